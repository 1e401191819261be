/*
 * Defines a list-row view whose bindable properties carry a main image, an optional badge, a
 * navigation image and a right image, plus header and subtext strings with their label styles, so
 * a page can configure one card from XAML or bindings. Most properties only store values for the
 * layout to bind to. Two of them act on change: ImageShape rebuilds the image transformation list
 * through ChangeImageShape, and IsBusy moves the view between the "IsBusy" and "Normal" visual
 * states. The constructor loads the compiled layout and then applies the current shape once,
 * because the shape callback does not run for a default value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Controls.Cards;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListCardContent : ContentView
    {
        /// <summary>
        /// Main image of the card; it has no default, so it stays null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource),
            typeof(ImageSource), typeof(ListCardContent));

        /// <summary>
        /// The converter lets XAML give this image, and each other image property marked the same
        /// way, as a plain string such as a file name or URI instead of an ImageSource object.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Image shown while ImageSource is still loading; like ImageSource it has no default.
        /// </summary>
        public static readonly BindableProperty ImageLoadingPlaceholderProperty =
            BindableProperty.Create(
                nameof(ImageLoadingPlaceholder), typeof(ImageSource), typeof(ListCardContent));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource) GetValue(ImageLoadingPlaceholderProperty);
            set => SetValue(ImageLoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Side length of the main image, 40 by default; the literal is written as 40.0 because the
        /// default must already be a double for a double property.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize),
            typeof(double), typeof(ListCardContent), 40.0);

        public double ImageSize
        {
            get => (double) GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        /// <summary>
        /// Opacity of the main image; the default 1.0 is fully opaque.
        /// </summary>
        public static readonly BindableProperty ImageOpacityProperty = BindableProperty.Create(nameof(ImageOpacity),
            typeof(double), typeof(ListCardContent), 1.0);

        public double ImageOpacity
        {
            get => (double) GetValue(ImageOpacityProperty);
            set => SetValue(ImageOpacityProperty, value);
        }

        /// <summary>
        /// Defaults to Unmodified, and every change runs OnImageShapeChanged. Only Unmodified and
        /// Circle are handled, so setting any other value makes this property's setter throw.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty = BindableProperty.Create(nameof(ImageShape),
            typeof(ImageShape), typeof(ListCardContent), ImageShape.Unmodified, propertyChanged: OnImageShapeChanged);

        public ImageShape ImageShape
        {
            get => (ImageShape) GetValue(ImageShapeProperty);
            set => SetValue(ImageShapeProperty, value);
        }

        /// <summary>
        /// Small secondary image on the card; it has no default.
        /// </summary>
        public static readonly BindableProperty BadgeImageSourceProperty = BindableProperty.Create(
            nameof(BadgeImageSource), typeof(ImageSource), typeof(ListCardContent));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource BadgeImageSource
        {
            get => (ImageSource) GetValue(BadgeImageSourceProperty);
            set => SetValue(BadgeImageSourceProperty, value);
        }

        /// <summary>
        /// Image shown while BadgeImageSource is still loading.
        /// </summary>
        public static readonly BindableProperty BadgeImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(BadgeImageLoadingPlaceholder), typeof(ImageSource), typeof(ListCardContent));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource BadgeImageLoadingPlaceholder
        {
            get => (ImageSource) GetValue(BadgeImageLoadingPlaceholderProperty);
            set => SetValue(BadgeImageLoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Badge side length, 28 by default, smaller than the 40 of the main image.
        /// </summary>
        public static readonly BindableProperty BadgeImageSizeProperty = BindableProperty.Create(
            nameof(BadgeImageSize),
            typeof(double), typeof(ListCardContent), 28.0);

        public double BadgeImageSize
        {
            get => (double) GetValue(BadgeImageSizeProperty);
            set => SetValue(BadgeImageSizeProperty, value);
        }

        public static readonly BindableProperty BadgeImageOpacityProperty = BindableProperty.Create(
            nameof(BadgeImageOpacity),
            typeof(double), typeof(ListCardContent), 1.0);

        public double BadgeImageOpacity
        {
            get => (double) GetValue(BadgeImageOpacityProperty);
            set => SetValue(BadgeImageOpacityProperty, value);
        }

        /// <summary>
        /// The badge is off unless this is set to true.
        /// </summary>
        public static readonly BindableProperty HasBadgeProperty = BindableProperty.Create(
            nameof(HasBadge),
            typeof(bool), typeof(ListCardContent), false);

        public bool HasBadge
        {
            get => (bool) GetValue(HasBadgeProperty);
            set => SetValue(HasBadgeProperty, value);
        }

        /// <summary>
        /// Read-only bindable property: only code holding this key can set it. Its default list is
        /// a single object shared by every instance, so the constructor replaces it through
        /// ChangeImageShape before anything is added to it.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty = BindableProperty.CreateReadOnly(
            nameof(Transformations), typeof(IList<ITransformation>), typeof(ListCardContent),
            new List<ITransformation>());

        public IList<ITransformation> Transformations
        {
            // Reads go through the public BindableProperty of the key, while the setter must pass
            // the key itself.
            get => (IList<ITransformation>) GetValue(TransformationsProperty.BindableProperty);
            set => SetValue(TransformationsProperty, value);
        }

        /// <summary>
        /// Unlike the badge and the right image, the navigation image is shown by default.
        /// </summary>
        public static readonly BindableProperty HasNavigationImageProperty = BindableProperty.Create(
            nameof(HasNavigationImage), typeof(bool), typeof(ListCardContent), true);

        public bool HasNavigationImage
        {
            get => (bool) GetValue(HasNavigationImageProperty);
            set => SetValue(HasNavigationImageProperty, value);
        }

        public static readonly BindableProperty NavigationImageSourceProperty = BindableProperty.Create(
            nameof(NavigationImageSource), typeof(ImageSource), typeof(ListCardContent));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource NavigationImageSource
        {
            get => (ImageSource) GetValue(NavigationImageSourceProperty);
            set => SetValue(NavigationImageSourceProperty, value);
        }

        /// <summary>
        /// Navigation image side length, 25 by default.
        /// </summary>
        public static readonly BindableProperty NavigationImageSizeProperty = BindableProperty.Create(
            nameof(NavigationImageSize),
            typeof(double), typeof(ListCardContent), 25.0);

        public double NavigationImageSize
        {
            get => (double) GetValue(NavigationImageSizeProperty);
            set => SetValue(NavigationImageSizeProperty, value);
        }

        /// <summary>
        /// The right image is off unless this is set to true.
        /// </summary>
        public static readonly BindableProperty HasRightImageProperty = BindableProperty.Create(
            nameof(HasRightImage), typeof(bool), typeof(ListCardContent), false);

        public bool HasRightImage
        {
            get => (bool) GetValue(HasRightImageProperty);
            set => SetValue(HasRightImageProperty, value);
        }

        public static readonly BindableProperty RightImageSourceProperty = BindableProperty.Create(
            nameof(RightImageSource), typeof(ImageSource), typeof(ListCardContent));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource RightImageSource
        {
            get => (ImageSource) GetValue(RightImageSourceProperty);
            set => SetValue(RightImageSourceProperty, value);
        }

        /// <summary>
        /// Right image side length, 24 by default.
        /// </summary>
        public static readonly BindableProperty RightImageSizeProperty = BindableProperty.Create(nameof(RightImageSize),
            typeof(double), typeof(ListCardContent), 24.0);

        public double RightImageSize
        {
            get => (double) GetValue(RightImageSizeProperty);
            set => SetValue(RightImageSizeProperty, value);
        }

        /// <summary>
        /// Both inner margin and inner padding default to zero on all four sides.
        /// </summary>
        public static readonly BindableProperty InnerMarginProperty = BindableProperty.Create(nameof(InnerMargin),
            typeof(Thickness), typeof(ListCardContent), new Thickness(0));

        public Thickness InnerMargin
        {
            get => (Thickness) GetValue(InnerMarginProperty);
            set => SetValue(InnerMarginProperty, value);
        }

        public static readonly BindableProperty InnerPaddingProperty = BindableProperty.Create(nameof(InnerPadding),
            typeof(Thickness), typeof(ListCardContent), new Thickness(0));

        public Thickness InnerPadding
        {
            get => (Thickness) GetValue(InnerPaddingProperty);
            set => SetValue(InnerPaddingProperty, value);
        }

        /// <summary>
        /// Header and subtext default to an empty string rather than null, so bound labels start
        /// out blank.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header),
            typeof(string), typeof(ListCardContent), string.Empty);

        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly BindableProperty SubTextProperty = BindableProperty.Create(nameof(SubText),
            typeof(string), typeof(ListCardContent), string.Empty);

        public string SubText
        {
            get => (string) GetValue(SubTextProperty);
            set => SetValue(SubTextProperty, value);
        }

        public static readonly BindableProperty HasSubTextProperty = BindableProperty.Create(nameof(HasSubText),
            typeof(string), typeof(ListCardContent), string.Empty);

        public string HasSubText
        {
            get => (string) GetValue(HasSubTextProperty);
            set => SetValue(HasSubTextProperty, value);
        }

        /// <summary>
        /// Label styles have no default.
        /// </summary>
        public static readonly BindableProperty HeaderLabelStyleProperty = BindableProperty.Create(
            nameof(HeaderLabelStyle), typeof(Style), typeof(ListCardContent));

        public Style HeaderLabelStyle
        {
            get => (Style) GetValue(HeaderLabelStyleProperty);
            set => SetValue(HeaderLabelStyleProperty, value);
        }

        public static readonly BindableProperty SubTextLabelStyleProperty = BindableProperty.Create(
            nameof(SubTextLabelStyle), typeof(Style), typeof(ListCardContent));

        public Style SubTextLabelStyle
        {
            get => (Style) GetValue(SubTextLabelStyleProperty);
            set => SetValue(SubTextLabelStyleProperty, value);
        }

        /// <summary>
        /// Not busy by default; each change is turned into a visual state by OnIsBusyChanged.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy),
            typeof(bool), typeof(ListCardContent), false, propertyChanged: OnIsBusyChanged);

        public bool IsBusy
        {
            get => (bool) GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// Long text is cut at the end by default.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(
            nameof(LineBreakMode),
            typeof(LineBreakMode), typeof(ListCardContent), LineBreakMode.TailTruncation);

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode) GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        /// <summary>
        /// The default -1 is the same as Label.MaxLines and means no line limit.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines),
            typeof(int), typeof(ListCardContent), -1);

        public int MaxLines
        {
            get => (int) GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }

        public ListCardContent()
        {
            InitializeComponent();

            // A default value never raises propertyChanged, so the shape is applied here by hand;
            // with the default Unmodified this also gives each instance its own empty
            // Transformations list in place of the shared default.
            ChangeImageShape();
        }

        private static void OnImageShapeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListCardContent) bindable).ChangeImageShape();
        }

        /// <summary>
        /// Runs after IsBusy has been stored, so newValue is the new flag.
        /// </summary>
        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewCell = (ListCardContent) bindable;
            var isBusy = (bool) newValue;

            // The name is looked up among this view's visual state groups; when no state of that
            // name exists the call returns false and the view is left unchanged. For example, true
            // selects "IsBusy" and a later false selects "Normal".
            VisualStateManager.GoToState(viewCell, isBusy ? "IsBusy" : "Normal");
        }

        /// <summary>
        /// Turns ImageShape into the FFImageLoading transformations held in Transformations.
        /// </summary>
        private void ChangeImageShape()
        {
            switch (ImageShape)
            {
                case ImageShape.Unmodified:
                    // A new empty list drops any circle crop added before.
                    Transformations = new List<ITransformation>();
                    return;
                case ImageShape.Circle:
                    // Appends to the current list instead of replacing it, so the property keeps
                    // the same list object. After Unmodified and then Circle, the list holds one
                    // CircleTransformation, and because propertyChanged fires only on a real
                    // change, Circle is not added twice in a row.
                    Transformations.Add(new CircleTransformation());
                    return;
                default:
                    // This exception leaves through the ImageShape setter, or through the
                    // constructor if the shape is unsupported there.
                    throw new ArgumentException($"The given ImageShape ${ImageShape} is not yet supported!");
            }
        }
    }
}
