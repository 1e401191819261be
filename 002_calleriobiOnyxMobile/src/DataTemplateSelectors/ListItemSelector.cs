/*
 * Picks the data template for each list item view model by comparing its Type property with a set
 * of control types, and returns the template property assigned to that case. Click cards and
 * expanding click cards also read flags to choose a chip or badge variant. All other matched types
 * map one to one, and any unmatched type falls back to DefaultTemplate. The templates are plain
 * settable properties, so a case whose template was never assigned makes the selector return null
 * for that item.
 */
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Views.Device.Details;

namespace callerio.biOnyx.Mobile.DataTemplateSelectors
{
    public class ListItemSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template property is filled from XAML. OnSelectTemplate alone decides which one an
        /// item receives.
        /// </summary>
        public DataTemplate ClickCardTemplate { get; set; }

        public DataTemplate ClickCardWithUserRoleChipTemplate { get; set; }

        public DataTemplate ClickCardWithComfortModeChipTemplate { get; set; }

        public DataTemplate ClickCardWithBleConnectedChipTemplate { get; set; }

        public DataTemplate ClickCardWithIconChipTemplate { get; set; }

        public DataTemplate ExpandingClickCardWithDeviceBadgeTemplate { get; set; }

        public DataTemplate ExpandingClickCardTemplate { get; set; }

        public DataTemplate SelectionCardTemplate { get; set; }

        public DataTemplate AccessPropertyClickCardTemplate { get; set; }

        public DataTemplate IdentificationCardTemplate { get; set; }

        public DataTemplate SwitchCardTemplate { get; set; }

        public DataTemplate PlusCardTemplate { get; set; }

        public DataTemplate SliderCardTemplate { get; set; }

        public DataTemplate AddCardTemplate { get; set; }

        public DataTemplate AddCardLargeTemplate { get; set; }

        public DataTemplate CustomAccessPointCardTemplate { get; set; }

        public DataTemplate AlexaComponentTemplate { get; set; }

        public DataTemplate CustomMaterialTextFieldTemplate { get; set; }

        public DataTemplate LabelTemplate { get; set; }

        public DataTemplate ButtonTemplate { get; set; }

        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate ImageTextTwoLinesTemplate { get; set; }

        public DataTemplate ImageTemplate { get; set; }

        /// <summary>
        /// Called by Xamarin.Forms for each item. It returns from the first branch that matches,
        /// and within the click card case the order of the flag checks decides the variant.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The as cast yields null for any item that is not a ListItemViewModel, and the
            // following line then throws NullReferenceException. Every item in a list using this
            // selector must therefore be a ListItemViewModel.
            var listItem = item as ListItemViewModel;
            // Types are compared with ==, so the match is exact. A subclass of ClickCard does not
            // match here and ends up with DefaultTemplate.
            if (listItem.Type == typeof(ClickCard))
            {
                // Chip flags are checked in a fixed priority: user role, comfort mode, BLE
                // connected, then icon. For example, an item with both HasUserRoleChip and
                // HasIconChip gets only the user-role template.
                if (listItem.HasUserRoleChip)
                {
                    return ClickCardWithUserRoleChipTemplate;
                }
                else if (listItem.HasComfortModeChip)
                {
                    return ClickCardWithComfortModeChipTemplate;
                }
                else if (listItem.HasBleConnectedChip)
                {
                    return ClickCardWithBleConnectedChipTemplate;
                }
                else if (listItem.HasIconChip)
                {
                    return ClickCardWithIconChipTemplate;
                }
                else
                {
                    // When no chip flag is set, the plain click card template is used.
                    return ClickCardTemplate;
                }
            }
            else if (listItem.Type == typeof(ExpandingClickCard))
            {
                // HasDeviceBadge is read only for expanding click cards, so on any other type it
                // has no effect.
                if (listItem.HasDeviceBadge)
                {
                    return ExpandingClickCardWithDeviceBadgeTemplate;
                }
                else
                {
                    return ExpandingClickCardTemplate;
                }
            }
            else if (listItem.Type == typeof(SelectionCard))
            {
                return SelectionCardTemplate;
            }
            else if (listItem.Type == typeof(SingleLineAccessPropertyCardContent))
            {
                return AccessPropertyClickCardTemplate;
            }
            else if (listItem.Type == typeof(IdentificationCardContent))
            {
                return IdentificationCardTemplate;
            }
            else if (listItem.Type == typeof(SwitchCard))
            {
                return SwitchCardTemplate;
            }
            else if (listItem.Type == typeof(SliderCard))
            {
                return SliderCardTemplate;
            }
            else if (listItem.Type == typeof(CustomAccessPointCard))
            {
                return CustomAccessPointCardTemplate;
            }
            else if (listItem.Type == typeof(AlexaComponent))
            {
                return AlexaComponentTemplate;
            }
            else if (listItem.Type == typeof(CustomMaterialTextField))
            {
                return CustomMaterialTextFieldTemplate;
            }
            else if (listItem.Type == typeof(ImageTextCardTwoLinesContent))
            {
                return ImageTextTwoLinesTemplate;
            }
            else if (listItem.Type == typeof(Image))
            {
                // Image, Label and Button here are the Xamarin.Forms controls, which allows plain
                // controls to be listed alongside cards.
                return ImageTemplate;
            }
            else if (listItem.Type == typeof(Label))
            {
                return LabelTemplate;
            }
            else if (listItem.Type == typeof(Button))
            {
                return ButtonTemplate;
            }
            else if (listItem.Type == typeof(PlusCard))
            {
                return PlusCardTemplate;
            }
            else if (listItem.Type == typeof(AddCard))
            {
                return AddCardTemplate;
            }
            else if (listItem.Type == typeof(AddCardLarge))
            {
                return AddCardLargeTemplate;
            }

            // Reached for any type not listed above, including a null Type, because every
            // comparison above is then false.
            return DefaultTemplate;
        }
    }
}
