/*
 * Chooses the data template for each finger item in a templated list. An unknown finger id gets
 * the add template, an enrolled finger gets the remove template, and any other finger gets the
 * placeholder.
 */
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using System;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Finger
{
    public class FingerSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate AddFingerTemplate { get; set; }
        public DataTemplate RemoveFingerTemplate { get; set; }
        public DataTemplate PlaceholderTemplate { get; set; }
        #endregion

        #region Methods
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is FingerViewModel finger)
            {
                // Unknown is tested first, so an item with an unknown id gets the add template
                // even when it is marked enrolled.
                if (finger.FingerDTO.FingerId == FingerIdentifier.Unknown)
                {
                    return AddFingerTemplate;
                }
                else if (finger.FingerDTO.IsEnrolled)
                {
                    return RemoveFingerTemplate;
                }

                return PlaceholderTemplate;
            }
            // A null item or one of any other type ends up here.
            throw new ArgumentException($"Item is not of type {typeof(FingerViewModel)}", nameof(item));
        }
        #endregion
    }
}
