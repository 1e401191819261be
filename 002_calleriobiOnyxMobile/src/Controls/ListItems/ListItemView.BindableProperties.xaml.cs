/*
 * Declares the bindable properties of the list item control, so that XAML bindings, styles and
 * setters can supply its command, texts, images, spacing and visibility. Each property is
 * registered with a change callback. When the stored value changes, the callback casts the new
 * value and copies it into the instance property of the same name on the ListItemView that raised
 * it. Most properties register TwoWay as their default binding mode, so a change on the control
 * flows back to the bound source. HasSubText, ImageSource and NavigationImageSource leave the mode
 * at the framework default. Command and CommandParameter also get wrappers here that read and
 * write the stored value through GetValue and SetValue.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Controls.Cards;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemView : ContentView
    {
        #region Command

        /// <summary>
        /// Registers Command with no default command. The callback's cast to ICommand lets null
        /// through, so clearing the binding leaves the property null rather than throwing.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(ListItemView),
            default(ICommand),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).Command = (ICommand)newValue);

        /// <summary>
        /// Nullable because the registered default is null, so any caller that executes the command
        /// has to check for null first.
        /// </summary>
        public ICommand? Command
        {
            // The framework stores values as object, so the getter casts back to ICommand; an
            // empty slot yields null.
            get => (ICommand?)GetValue(CommandProperty);
            // The change callback assigns this same property. A change therefore leads to a second
            // SetValue carrying the value already stored, which the framework treats as unchanged,
            // so the callback does not fire again.
            set => SetValue(CommandProperty, value);
        }

        #endregion

        #region CommandParameter

        /// <summary>
        /// Typed as object, so the callback forwards any value, including null, without a cast.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(ListItemView),
            default(object),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).CommandParameter = newValue);

        /// <summary>
        /// Nullable because the default is null and a binding may clear it at any time.
        /// </summary>
        public object? CommandParameter
        {
            // No cast is needed because the stored type is already object.
            get => GetValue(CommandParameterProperty);
            // As with Command, the callback writes back the value that is already stored here, so
            // no further change is raised.
            set => SetValue(CommandParameterProperty, value);
        }

        #endregion

        #region IsEnabled

        /// <summary>
        /// Defaults to true, so the item starts enabled. The callback unboxes the new value to bool
        /// and assigns it to the instance's IsEnabled property.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            nameof(IsEnabled),
            typeof(bool),
            typeof(ListItemView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).IsEnabled = (bool)newValue);

        #endregion

        #region IsVisible

        /// <summary>
        /// Defaults to true, so the item is shown until a binding supplies false.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            nameof(IsVisible),
            typeof(bool),
            typeof(ListItemView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).IsVisible = (bool)newValue);

        #endregion

        #region Opacity

        /// <summary>
        /// Defaults to 1.0, which is fully opaque. The callback unboxes the new value to double
        /// before assigning Opacity.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(
            nameof(Opacity),
            typeof(double),
            typeof(ListItemView),
            defaultValue: 1.0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).Opacity = (double)newValue);

        #endregion

        #region HasSubText

        /// <summary>
        /// No default value or binding mode is passed. The callback unboxes the new value to bool
        /// and copies it into HasSubText.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty HasSubTextProperty = BindableProperty.Create(
            nameof(HasSubText),
            typeof(bool),
            typeof(ListItemView),
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).HasSubText = (bool)newValue);

        #endregion

        #region Header

        /// <summary>
        /// No default value is given. The string cast passes null through when the header is
        /// cleared.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(string),
            typeof(ListItemView),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).Header = (string)newValue);

        #endregion

        #region ImageShape

        /// <summary>
        /// Starts at default(ImageShape). The callback casts the new value to ImageShape and
        /// assigns it to the instance.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty ImageShapeProperty = BindableProperty.Create(
            nameof(ImageShape),
            typeof(ImageShape),
            typeof(ListItemView),
            default(ImageShape),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).ImageShape = (ImageShape)newValue);

        #endregion

        #region ImageSource

        /// <summary>
        /// Has no default image and uses the framework's default binding mode. The extra
        /// parentheses around the lambda do not change its meaning.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(ListItemView),
            propertyChanged: ((bindable, oldValue, newValue) => ((ListItemView)bindable).ImageSource = (ImageSource)newValue));

        #endregion

        #region InnerMargin

        /// <summary>
        /// Defaults to left 15, top 10, right 15 and bottom 10. That gives 30 units of horizontal
        /// and 20 units of vertical inner spacing when no value is bound.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty InnerMarginProperty = BindableProperty.Create(
            nameof(InnerMargin),
            typeof(Thickness),
            typeof(ListItemView),
            defaultValue: new Thickness(15d, 10d, 15d, 10d),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).InnerMargin = (Thickness)newValue);

        #endregion

        #region LineBreakMode

        /// <summary>
        /// Defaults to TailTruncation, so text that does not fit is cut off at its end.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(
            nameof(LineBreakMode),
            typeof(LineBreakMode),
            typeof(ListItemView),
            defaultValue: LineBreakMode.TailTruncation,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).LineBreakMode = (LineBreakMode)newValue);

        #endregion

        #region MaxLines

        /// <summary>
        /// Stored as a double with a default of 3. The callback unboxes the new value as double, so
        /// MaxLines receives a double.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(
            nameof(MaxLines),
            typeof(double),
            typeof(ListItemView),
            defaultValue: 3d,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).MaxLines = (double)newValue);

        #endregion

        #region NavigationImageSource

        /// <summary>
        /// Registered like ImageSource, with no default image and the framework's default binding
        /// mode.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public static readonly BindableProperty NavigationImageSourceProperty = BindableProperty.Create(
            nameof(NavigationImageSource),
            typeof(ImageSource),
            typeof(ListItemView),
            propertyChanged: ((bindable, oldValue, newValue) => ((ListItemView)bindable).NavigationImageSource = (ImageSource)newValue));

        #endregion

        #region Padding

        /// <summary>
        /// Defaults to left 5, top 10, right 5 and bottom 10, which is 10 units of horizontal and
        /// 20 units of vertical padding. The callback forwards the new value to the instance's
        /// Padding property.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            nameof(Padding),
            typeof(Thickness),
            typeof(ListItemView),
            defaultValue: new Thickness(5d, 10d, 5d, 10d),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).Padding = (Thickness)newValue);

        #endregion

        #region SubText

        /// <summary>
        /// The default is explicitly null, so no sub text is shown until one is set. The string
        /// cast lets a cleared binding pass null through.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeTrailingCommaInAttributeList")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public static readonly BindableProperty SubTextProperty = BindableProperty.Create(
            nameof(SubText),
            typeof(string),
            typeof(ListItemView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ListItemView)bindable).SubText = (string)newValue);

        #endregion
    }
}
