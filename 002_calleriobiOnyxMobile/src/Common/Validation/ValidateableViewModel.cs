using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.Validation
{
    /// <summary>
    /// A view model that reports its input errors per key through
    /// <see cref="INotifyDataErrorInfo"/>. Several errors may share one key; each is set and
    /// cleared on its own.
    /// </summary>
    public class ValidateableViewModel : BindableBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => this.errors.Values.Any(list => list.Count > 0);

        public IEnumerable GetErrors(string propertyName)
        {
            return this.errors.TryGetValue(propertyName ?? string.Empty, out var list) ? list.ToList() : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Sets the required-field error under the key when <paramref name="hasError"/> is true,
        /// clears it otherwise.
        /// </summary>
        protected void SetRequiredError(bool hasError, string propertyName)
        {
            this.SetError(hasError, Translations.RequiredFullName, propertyName);
        }

        /// <summary>
        /// Clears the name-length error under the key when the name is valid, sets it otherwise.
        /// </summary>
        protected void SetUserNameLengthError(bool isValid, string propertyName)
        {
            this.SetError(!isValid, Translations.InputErrorMessage, propertyName);
        }

        protected void SetError(bool hasError, string error, string propertyName)
        {
            string key = propertyName ?? string.Empty;
            if (!this.errors.TryGetValue(key, out var list))
            {
                list = new List<string>();
                this.errors[key] = list;
            }

            bool changed = hasError ? !list.Contains(error) : list.Contains(error);
            if (!changed)
            {
                return;
            }

            if (hasError)
            {
                list.Add(error);
            }
            else
            {
                list.Remove(error);
            }

            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(key));
            this.RaisePropertyChanged(nameof(this.HasErrors));
        }
    }
}
