using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.ViewModels
{
    /// <summary>
    /// A text field bound to one string property of a model: the model property's validation
    /// attributes check the text, its DisplayName and Description attributes name the
    /// translations of the placeholder and the error text.
    /// </summary>
    public class TextViewModel : BindableBase
    {
        private readonly IReadOnlyList<ValidationAttribute> validationAttributes;
        private readonly string memberName;
        private readonly bool validateOnTextChange;
        private string text;
        private string placeholder;
        private string errorText;
        private bool hasError;

        private TextViewModel(PropertyInfo property, string placeholder, string errorText, bool validateOnTextChange)
        {
            this.memberName = property.Name;
            this.validationAttributes = property.GetCustomAttributes<ValidationAttribute>(true).ToList();
            this.validateOnTextChange = validateOnTextChange;
            this.placeholder = placeholder ?? Translate(property.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName);
            this.errorText = errorText ?? Translate(property.GetCustomAttribute<DescriptionAttribute>(true)?.Description);
        }

        /// <summary>
        /// Builds the field for the model property the expression names. Without a placeholder or
        /// error text the translations named by the property's attributes are used; with
        /// validateOnTextChange every change of the text is validated at once.
        /// </summary>
        public static TextViewModel For<TModel>(Expression<Func<TModel, string>> property, string placeholder = null, string errorText = null, bool validateOnTextChange = false)
        {
            if (!(property?.Body is MemberExpression member) || !(member.Member is PropertyInfo propertyInfo))
            {
                throw new ArgumentException("The expression must name a property.", nameof(property));
            }

            return new TextViewModel(propertyInfo, placeholder, errorText, validateOnTextChange);
        }

        public string Text
        {
            get => this.text;
            set
            {
                if (this.SetProperty(ref this.text, value) && this.validateOnTextChange)
                {
                    this.Validate();
                }
            }
        }

        public string Placeholder
        {
            get => this.placeholder;
            set => this.SetProperty(ref this.placeholder, value);
        }

        public string ErrorText
        {
            get => this.errorText;
            set => this.SetProperty(ref this.errorText, value);
        }

        public bool HasError
        {
            get => this.hasError;
            private set => this.SetProperty(ref this.hasError, value);
        }

        /// <summary>
        /// Checks the text against the model property's validation attributes and shows the error
        /// when it fails.
        /// </summary>
        public bool Validate()
        {
            var context = new ValidationContext(this) { MemberName = this.memberName };
            bool isValid = Validator.TryValidateValue(this.Text, context, new List<ValidationResult>(), this.validationAttributes);
            this.HasError = !isValid;
            return isValid;
        }

        private static string Translate(string resourceKey)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                return null;
            }

            return Translations.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture) ?? resourceKey;
        }
    }
}
