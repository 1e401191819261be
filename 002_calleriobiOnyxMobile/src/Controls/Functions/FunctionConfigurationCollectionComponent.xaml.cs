using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionConfigurationCollectionComponent : FlexLayout
    {
        /// <summary>
        /// Registers the five tile templates with the selector, then binds ItemsSource to this
        /// component's own FunctionItemSource so tiles wrap in rows.
        /// </summary>
        private void InitializeComponent()
        {
            if (StyleId == null)
            {
                StyleId = "Instance";
            }
            Instance = this;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("FunctionTypeToImageConverter", new FunctionTypeToImageConverter());
            resources.Add("BooleanInverterConverter", ((IMarkupExtension)new BooleanInverterConverter()).ProvideValue(null));
            resources.Add("WebhookWarningTextConverter", new WebhookWarningTextConverter());
            resources.Add("FunctionWebhookSymbolTypeToImageConverter", new FunctionWebhookSymbolTypeToImageConverter());

            var removeFunctionTemplate = new DataTemplate(CreateRemoveFunctionTemplate);
            resources.Add("RemoveFunctionTemplate", removeFunctionTemplate);
            var editFunctionTemplate = new DataTemplate(CreateEditFunctionTemplate);
            resources.Add("EditFunctionTemplate", editFunctionTemplate);
            var addFunctionTemplate = new DataTemplate(CreateAddFunctionTemplate);
            resources.Add("AddFunctionTemplate", addFunctionTemplate);
            var viewFunctionTemplate = new DataTemplate(CreateViewFunctionTemplate);
            resources.Add("ViewFunctionTemplate", viewFunctionTemplate);
            var placeholderTemplate = new DataTemplate(CreatePlaceholderTemplate);
            resources.Add("PlaceholderTemplate", placeholderTemplate);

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
            SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FunctionItemSource", source: this));
            Direction = FlexDirection.Row;
            JustifyContent = FlexJustify.Start;
            Wrap = FlexWrap.Wrap;
            Resources = resources;
        }
    }
}
