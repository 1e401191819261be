/*
 * A Xamarin.Forms card body that shows an image, a header line and a subtext line, and exposes
 * each setting as a bindable property for its compiled XAML markup. Two properties react to
 * changes. ImageShape rebuilds the FFImageLoading transformation list applied to the image, and
 * IsBusy switches the view between two named visual states. The constructor loads the markup first
 * and then applies the default shape, so every instance starts with its own empty transformation
 * list.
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class ImageTextCardTwoLinesContent : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ListCardContent), default(ImageSource));

        /// <summary>
        /// ImageSourceConverter lets XAML assign a plain string here, which is converted to an
        /// ImageSource before the setter runs.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly BindableProperty ImageLoadingPlaceholderProperty = BindableProperty.Create(nameof(ImageLoadingPlaceholder), typeof(ImageSource), typeof(ListCardContent), default(ImageSource));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource)GetValue(ImageLoadingPlaceholderProperty);
            set => SetValue(ImageLoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Defaults to 40 device-independent units when nothing is set.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ListCardContent), 40.0);

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        /// <summary>
        /// Defaults to Unmodified; every change runs OnImageShapeChanged, which rebuilds
        /// Transformations.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty = BindableProperty.Create(nameof(ImageShape), typeof(ImageShape), typeof(ListCardContent), ImageShape.Unmodified, propertyChanged: OnImageShapeChanged);


        public double ImageOpacity
        {
            get => (double)GetValue(ImageOpacityProperty);
            set => SetValue(ImageOpacityProperty, value);
        }

        /// <summary>
        /// Defaults to 1.0, fully opaque.
        /// </summary>
        public static readonly BindableProperty ImageOpacityProperty = BindableProperty.Create(nameof(ImageOpacity), typeof(double), typeof(ListCardContent), defaultValue: 1.0);

        public ImageShape ImageShape
        {
            get => (ImageShape) GetValue(ImageShapeProperty);
            set => SetValue(ImageShapeProperty, value);
        }

        /// <summary>
        /// Read-only property: the default list given here is one object created once for the
        /// property, and the constructor replaces it with a fresh list before any shape can add to
        /// it.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty = BindableProperty.CreateReadOnly(nameof(Transformations), typeof(IList<ITransformation>), typeof(ListCardContent), new List<ITransformation>());
        public IList<ITransformation> Transformations
        {
            get => (IList<ITransformation>) GetValue(TransformationsProperty.BindableProperty);
            // Writing a read-only bindable property needs the key, so this passes
            // TransformationsProperty rather than its BindableProperty.
            set => SetValue(TransformationsProperty, value);
        }

        public static readonly BindableProperty NavigationImageSourceProperty = BindableProperty.Create(nameof(NavigationImageSource), typeof(ImageSource), typeof(ListCardContent), default(ImageSource));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource NavigationImageSource
        {
            get => (ImageSource)GetValue(NavigationImageSourceProperty);
            set => SetValue(NavigationImageSourceProperty, value);
        }

        /// <summary>
        /// Defaults to 25 device-independent units, smaller than the main image's 40.
        /// </summary>
        public static readonly BindableProperty NavigationImageSizeProperty = BindableProperty.Create(nameof(NavigationImageSize), typeof(double), typeof(ListCardContent), 25.0);

        public double NavigationImageSize
        {
            get => (double)GetValue(NavigationImageSizeProperty);
            set => SetValue(NavigationImageSizeProperty, value);
        }

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(ListCardContent), string.Empty);

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly BindableProperty SubTextProperty = BindableProperty.Create(nameof(SubText), typeof(string), typeof(ListCardContent), string.Empty);

        public string SubText
        {
            get => (string)GetValue(SubTextProperty);
            set => SetValue(SubTextProperty, value);
        }

        public static readonly BindableProperty HasSubTextProperty = BindableProperty.Create(nameof(HasSubText), typeof(string), typeof(ListCardContent), string.Empty);
        public string HasSubText
        {
            get => (string)GetValue(HasSubTextProperty);
            set => SetValue(HasSubTextProperty, value);
        }

        public static readonly BindableProperty HeaderLabelStyleProperty = BindableProperty.Create(nameof(HeaderLabelStyle), typeof(Style), typeof(ListCardContent));

        public Style HeaderLabelStyle
        {
            get => (Style)GetValue(HeaderLabelStyleProperty);
            set => SetValue(HeaderLabelStyleProperty, value);
        }

        public static readonly BindableProperty SubTextLabelStyleProperty = BindableProperty.Create(nameof(SubTextLabelStyle), typeof(Style), typeof(ListCardContent));

        public Style SubTextLabelStyle
        {
            get => (Style)GetValue(SubTextLabelStyleProperty);
            set => SetValue(SubTextLabelStyleProperty, value);
        }

        /// <summary>
        /// Each change runs OnIsBusyChanged, which moves the view to the matching visual state.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ListCardContent), default(bool),
            propertyChanged: OnIsBusyChanged);

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(ListCardContent), LineBreakMode.TailTruncation);

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        /// <summary>
        /// Defaults to -1, the value Xamarin.Forms Label uses for no line limit.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(ListCardContent), -1);

        public int MaxLines
        {
            get => (int) GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }

        public ImageTextCardTwoLinesContent()
        {
            InitializeComponent();
            // Runs after InitializeComponent with ImageShape still at its Unmodified default,
            // which swaps the shared default list for a new empty one on this instance.
            ChangeImageShape();
        }

        /// <summary>
        /// Bindable properties call this only when the new value differs from the old, so setting
        /// Circle twice in a row adds only one CircleTransformation.
        /// </summary>
        private static void OnImageShapeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (ImageTextCardTwoLinesContent) bindable;
            self.ChangeImageShape();
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var isBusy = (bool) newValue;
            var self = (ImageTextCardTwoLinesContent) bindable;
            // The names must match visual states declared for this view; true selects "IsBusy" and
            // false selects "Normal".
            VisualStateManager.GoToState(self, isBusy ? "IsBusy" : "Normal");
        }

        /// <summary>
        /// Unmodified replaces the list with a new empty one. Circle appends to the current list.
        /// For example, Unmodified then Circle leaves one CircleTransformation, and going back to
        /// Unmodified clears it by replacing the list.
        /// </summary>
        private void ChangeImageShape()
        {
            switch (ImageShape)
            {
                case ImageShape.Unmodified:
                    Transformations = new List<ITransformation>();
                    break;
                case ImageShape.Circle:
                    // Nothing is cleared first; the list is empty here only because the earlier
                    // shape was Unmodified, which replaced it.
                    Transformations.Add(new CircleTransformation());
                    break;
                default:
                    // Any other ImageShape value throws. Because this runs inside the
                    // property-changed callback, the exception comes out of the ImageShape setter.
                    throw new ArgumentException($"The given ImageShape ${ImageShape} is not yet supported!");
            }
        }
    }
}
