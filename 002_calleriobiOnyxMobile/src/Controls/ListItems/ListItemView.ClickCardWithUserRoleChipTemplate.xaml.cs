/*
 * Builds the view tree for one list-item style: a ClickCard holding a ListCardContent, whose body
 * is a UserRoleChip. Every setting is bound by property name to ListItemViewModel, so the tree
 * takes its values from whatever BindingContext it later receives.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// Each call creates new controls, so no two list items share an instance; the tree is
        /// returned typed as object.
        /// </summary>
        object LoadClickCardWithUserRoleChipTemplate()
        {
            // Spacing is bound at two levels, Margin and Padding on the outer card and InnerMargin
            // and InnerPadding on the inner content, so each layer can be spaced separately.
            // Command, enabled and visible state are bound on the card, so they apply to the whole
            // item.
            return
                new ClickCard
                {
                    Content =
                        new Components.ListCardContent
                        {
                            Content =
                                new Controls.Chips.UserRoleChip()
                                    .Bind(Controls.Chips.UserRoleChip.IsComfortModeProperty, nameof(ListItemViewModel.IsComfortMode))
                                    .Bind(Controls.Chips.UserRoleChip.UserRoleProperty, nameof(ListItemViewModel.UserRole))
                        }
                            .Bind(Xamarin.Forms.Layout.MarginProperty, nameof(ListItemViewModel.InnerMargin))
                            .Bind(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.InnerPadding))
                            .Bind(Components.ListCardContent.HeaderProperty, nameof(ListItemViewModel.Header))
                            .Bind(Components.ListCardContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape))
                            .Bind(Components.ListCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource))
                            .Bind(Components.ListCardContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines))
                }
                    .Bind(Xamarin.Forms.Layout.MarginProperty, nameof(ListItemViewModel.Margin))
                    .Bind(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding))
                    .Bind(ClickCard.CommandProperty, nameof(ListItemViewModel.Command))
                    .Bind(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter))
                    .Bind(IsEnabledProperty, nameof(ListItemViewModel.IsEnabled))
                    .Bind(IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
        }
    }
}
