/*
 * Picks one of five DataTemplates for a function tile by reading flags on its FunctionViewModel.
 * The templates are supplied through the settable properties, and a fixed order of checks means
 * the first flag that matches wins.
 */
using System;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public class FunctionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddFunctionTemplate { get; set; }

        public DataTemplate RemoveFunctionTemplate { get; set; }

        public DataTemplate ViewFunctionTemplate { get; set; }

        public DataTemplate EditFunctionTemplate { get; set; }

        public DataTemplate PlaceholderTemplate { get; set; }

        /// <summary>
        /// Order matters: a tile that is both placeholder and dummy gets the placeholder template,
        /// and an enabled tile gets the remove template even if it is editable. Only a tile with
        /// none of the four flags gets the view template. Any item that is not a FunctionViewModel
        /// throws.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
            if (item is FunctionViewModel functionViewModel) {
                if (functionViewModel.IsPlaceHolder) {
                    return this.PlaceholderTemplate;
                }

                if (functionViewModel.IsDummy) {
                    return this.AddFunctionTemplate;
                }

                if (functionViewModel.IsEnabled) {
                    return this.RemoveFunctionTemplate;
                }

                if (functionViewModel.IsEditable) {
                    return this.EditFunctionTemplate;
                }

                return this.ViewFunctionTemplate;
            }

            throw new ArgumentException($"Item is not of type {typeof(FunctionViewModel)}", nameof(item));
        }
    }
}
