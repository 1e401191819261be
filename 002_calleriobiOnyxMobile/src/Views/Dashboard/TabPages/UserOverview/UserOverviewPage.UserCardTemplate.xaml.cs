/*
 * Builds in code the view for one user item in a data template: a clickable card that wraps list
 * content and a horizontal row of chips, all bound to the item. The card's select command is taken
 * from the element named "Instance", which is looked up through the name scopes of parentValues.
 * Chip colors are resolved the same way through parentValues, falling back to application
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.XamlExtensions;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview {

    public partial class UserOverviewPage : global::callerio.biOnyx.Mobile.Common.Pages.BasePage {

        private sealed partial class ait {

            /// <summary>
            /// Each call builds a new card tree. Bindings without an explicit source resolve
            /// against the BindingContext that the template host gives the card, which is the user
            /// item.
            /// </summary>
            internal object LoadDataTemplate() {
                var card = new ClickCard();
                // Gives each generated card a separate name scope, apart from the page's scope.
                NameScope.SetNameScope(card, new NameScope());
                // The source is the element named "Instance", so SelectUserCommand is read from
                // that element's BindingContext rather than from the item.
                card.SetBinding(ClickCard.CommandProperty, new Binding("BindingContext.SelectUserCommand", source: FindByName("Instance")));
                // The "." path passes the whole item as the command parameter, so the command
                // knows which user was tapped.
                card.SetBinding(ClickCard.CommandParameterProperty, new Binding("."));

                var content = new ListCardContent();
                content.SetBinding(ListCardContent.HasRightImageProperty, new Binding("IsTimeScheduleControlVisible"));
                content.SetBinding(ListCardContent.HeaderProperty, new Binding("User.Name"));
                content.SetBinding(ListCardContent.ImageOpacityProperty, new Binding("ImageOpacity"));
                content.SetValue(ListCardContent.ImageShapeProperty, ImageShape.Circle);
                content.SetBinding(ListCardContent.ImageSourceProperty, new Binding("UserRoleIcon"));
                // IsDummy drives the busy state here and on every chip, so placeholder items show
                // as loading.
                content.SetBinding(ListCardContent.IsBusyProperty, new Binding("IsDummy"));
                content.SetValue(ListCardContent.MaxLinesProperty, 1);
                content.SetBinding(ListCardContent.NavigationImageSourceProperty, new Binding("DetailsIcon"));
                content.SetValue(ListCardContent.RightImageSizeProperty, 24d);
                content.SetBinding(ListCardContent.RightImageSourceProperty, new Binding("TimeScheduleIcon"));

                // This row of chips becomes the content's inner content.
                var chipsLayout = new StackLayout();
                chipsLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                chipsLayout.SetValue(StackLayout.SpacingProperty, 8d);

                var roleChip = new UserRoleChip();
                roleChip.SetBinding(Chip.IsBusyProperty, new Binding("IsDummy"));
                roleChip.SetBinding(UserRoleChip.IsComfortModeProperty, new Binding("IsComfortMode"));
                roleChip.SetBinding(UserRoleChip.UserRoleProperty, new Binding("User.UserRole"));
                chipsLayout.Children.Add(roleChip);

                var appFunctionsChip = new UserWithAppFunctionsChip();
                appFunctionsChip.SetBinding(Chip.IsBusyProperty, new Binding("IsDummy"));
                appFunctionsChip.SetBinding(UserWithAppFunctionsChip.IsComfortModeProperty, new Binding("IsComfortMode"));
                appFunctionsChip.SetBinding(UserWithAppFunctionsChip.UserRoleProperty, new Binding("User.UserRole"));
                chipsLayout.Children.Add(appFunctionsChip);

                var invitedChip = new Chip();
                invitedChip.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10d, 0d));
                invitedChip.SetBinding(Chip.IsBusyProperty, new Binding("IsDummy"));
                invitedChip.SetValue(Chip.IsCheckedProperty, false);
                invitedChip.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInvitedUser"));
                // The text is translated once, when the card is built, so it stays a fixed string
                // rather than a binding.
                invitedChip.Text = (string)((IMarkupExtension)new TranslateExtension { Key = "Invited" }).ProvideValue(null);
                // The casts throw if the found resource is not a Color.
                invitedChip.UncheckedColor = (Color)FindResource("OrangeColor");
                invitedChip.UncheckedTextColor = (Color)FindResource("OnAccentColor");
                invitedChip.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                chipsLayout.Children.Add(invitedChip);

                var disabledChip = new DisabledChip();
                disabledChip.SetBinding(Chip.IsBusyProperty, new Binding("IsDummy"));
                disabledChip.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisabled"));
                chipsLayout.Children.Add(disabledChip);

                // Nesting order: the chips go inside the list content, and the list content goes
                // inside the card.
                content.SetValue(ContentView.ContentProperty, chipsLayout);
                card.SetValue(ContentView.ContentProperty, content);
                return card;
            }

            /// <summary>
            /// Scans parentValues in their stored order and returns the first non-null match.
            /// Entries that are not BindableObject, or that have no name scope, are skipped.
            /// Returns null when no entry has the name.
            /// </summary>
            private object FindByName(string name) {
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// The first VisualElement in parentValues whose Resources contain the key wins.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // The fallback uses the application's dictionary indexer, which throws when the
                // key is absent there too.
                return Application.Current.Resources[key];
            }
        }
    }
}
