/*
 * Sets up, in code, the tile layout of a function collection by filling a fresh resource
 * dictionary with converters and templates, handing the same template objects to a
 * FunctionTemplateSelector and turning this FlexLayout into a wrapping bindable layout over its
 * own FunctionItemSource.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public partial class FunctionConfigurationCollectionComponent : FlexLayout
    {
        /// <summary>
        /// Registers the five tile templates with the selector, then binds ItemsSource to this
        /// component's own FunctionItemSource so tiles wrap in rows. The view tile is the item
        /// template of the XAML, which is cleared so that the selector chooses per item.
        /// </summary>
        private void InitializeItemTemplates()
        {
            // An existing StyleId is kept and only a null one gets the default.
            if (StyleId == null)
            {
                StyleId = "Instance";
            }
            // Each call assigns Instance to this component, so a later instance replaces an
            // earlier reference.
            Instance = this;

            var resources = new ResourceDictionary();
            // Assigning a new dictionary replaces whatever Resources held before, so entries must
            // be re-added below.
            Resources = resources;
            resources.Add("FunctionTypeToImageConverter", new FunctionTypeToImageConverter());
            // The converter is obtained through its markup-extension ProvideValue with a null
            // service provider, not stored as constructed.
            resources.Add("BooleanInverterConverter", ((IMarkupExtension)new BooleanInverterConverter()).ProvideValue(null));
            resources.Add("WebhookWarningTextConverter", new InvalidWebhookInfoConverter());
            resources.Add("FunctionWebhookSymbolTypeToImageConverter", new FunctionWebhookSymbolTypeToImageConverter());

            var removeFunctionTemplate = CreateFunctionTemplate();
            resources.Add("RemoveFunctionTemplate", removeFunctionTemplate);
            var editFunctionTemplate = CreateFunctionCardTemplate();
            resources.Add("EditFunctionTemplate", editFunctionTemplate);
            var addFunctionTemplate = CreateAddFunctionTemplate();
            resources.Add("AddFunctionTemplate", addFunctionTemplate);
            // The XAML item template must be read before the next line clears it; reversed, the
            // view template would be null.
            var viewFunctionTemplate = BindableLayout.GetItemTemplate(this);
            BindableLayout.SetItemTemplate(this, null);
            resources.Add("ViewFunctionTemplate", viewFunctionTemplate);
            var placeholderTemplate = CreateSelectFunctionHintTemplate();
            resources.Add("PlaceholderTemplate", placeholderTemplate);

            // The selector and the dictionary share the same template instances.
            var functionTemplateSelector = new FunctionTemplateSelector
            {
                AddFunctionTemplate = addFunctionTemplate,
                EditFunctionTemplate = editFunctionTemplate,
                PlaceholderTemplate = placeholderTemplate,
                RemoveFunctionTemplate = removeFunctionTemplate,
                ViewFunctionTemplate = viewFunctionTemplate
            };
            resources.Add("FunctionTemplateSelector", functionTemplateSelector);

            AlignContent = FlexAlignContent.Start;
            BindableLayout.SetItemTemplateSelector(this, functionTemplateSelector);
            // The binding source is this component, not its BindingContext, so FunctionItemSource
            // resolves on the component itself.
            SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FunctionItemSource", source: this));
            Direction = FlexDirection.Row;
            JustifyContent = FlexJustify.Start;
            Wrap = FlexWrap.Wrap;
            Resources = resources;
        }
    }
}
