/*
 * Builds the item template for the role choices: each item becomes a tile with a round icon frame
 * above a name label. Tapping a tile sends that item to the page view model's
 * SelectUserRoleCommand, and the item's IsSelected flag switches the frame background through data
 * triggers.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Views.Users.NewUser.NewAdmin.AddAdmin;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add;
public partial class AddNewPersonPage : WizardStepPage
{
    /// <summary>
    /// The factory lambda runs once per tile that is created, so the resource lookups below also
    /// run for each tile.
    /// </summary>
    private DataTemplate CreateRoleTypeTemplate()
    {
        return new DataTemplate(() =>
        {
            var layout = new StackLayout();
            // A relative basis of 0.3333 makes each tile take a third of the flex container's main
            // axis.
            FlexLayout.SetBasis(layout, new FlexBasis(0.3333f, true));

            var tapGesture = new TapGestureRecognizer();
            // The source is the page, so this path reaches the page's view model and not the item.
            // The "." binding then passes the tapped item itself as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectUserRoleCommand", source: this));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            layout.GestureRecognizers.Add(tapGesture);

            // A corner radius of 28 is half the 56 size, which makes the frame a circle, and
            // clipping keeps the image inside it.
            var frame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 28f,
                HasShadow = false,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.Center,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 56
            };

            // The two triggers cover both states, so a deselected tile goes back to a transparent
            // background instead of staying blue.
            var selectedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindStaticResource("BlueColor")
            });
            frame.Triggers.Add(selectedTrigger);

            var unselectedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsSelected"),
                Value = "False"
            };
            unselectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.Transparent
            });
            frame.Triggers.Add(unselectedTrigger);

            // A 48-unit image inside the 56-unit frame leaves a 4-unit ring where the selected
            // background shows.
            var image = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 48
            };
            image.SetBinding(VisualElement.OpacityProperty, new Binding(nameof(RoleTypeViewModel.OpacityValue)));
            image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(RoleTypeViewModel.Image)));
            frame.Content = image;
            layout.Children.Add(frame);

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("MediumTextStyle"),
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(VisualElement.OpacityProperty, new Binding(nameof(RoleTypeViewModel.OpacityValue)));
            label.SetBinding(Label.TextProperty, new Binding(nameof(RoleTypeViewModel.Name)));
            layout.Children.Add(label);

            return layout;
        });
    }

    /// <summary>
    /// Checks the page's own resources first and then the application's, and throws
    /// KeyNotFoundException with the key if neither has it.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        return (Application.Current.Resources.TryGetValue(key, out var appResource) ? appResource : throw new KeyNotFoundException(key));
    }
}
