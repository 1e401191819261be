/*
 * Backs a card body that shows an image beside a header text, exposing its settings as bindable
 * properties for the XAML layout to bind to. The chosen image shape becomes a list of
 * FFImageLoading transformations: the constructor applies the initial shape after
 * InitializeComponent, and later shape changes reach the same method through the property-changed
 * callback. The remaining properties only hold values for bindings.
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
    public partial class ImageTextCardContent
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageTextCardContent), null,
                BindingMode.OneWay);

        public static readonly BindableProperty ImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(ImageLoadingPlaceholder), typeof(ImageSource), typeof(ImageTextCardContent), null,
            BindingMode.OneWay);

        /// <summary>
        /// Each change of shape reruns ChangeImageShape; assigning the value it already has raises
        /// no callback, so no second transformation is added that way.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty =
            BindableProperty.Create(nameof(ImageShape), typeof(ImageShape), typeof(ImageTextCardContent),
                ImageShape.Unmodified, BindingMode.OneWay, propertyChanged: OnImageShapeChanged);

        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ImageTextCardContent), 40.0,
                BindingMode.OneWay);

        /// <summary>
        /// Registered read-only, so only this class can replace the list through the key, while
        /// others can read it and change its contents.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty =
            BindableProperty.CreateReadOnly(nameof(Transformations), typeof(IList<ITransformation>),
                typeof(ImageTextCardContent), new List<ITransformation>(), BindingMode.OneWayToSource);

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(ImageTextCardContent), string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty HeaderLabelStyleProperty =
            BindableProperty.Create(nameof(HeaderLabelStyle), typeof(Style), typeof(ImageTextCardContent), default(Style), BindingMode.OneWay);

        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode),
            typeof(LineBreakMode), typeof(ListCardContent), LineBreakMode.TailTruncation, BindingMode.OneWay);

        public static readonly BindableProperty IsTorredexProperty = BindableProperty.Create(nameof(IsTorredex),
            typeof(bool), typeof(FunctionCardContent), false, BindingMode.OneWay);

        /// <summary>
        /// The converter lets XAML give the image as a string, such as a file name or URI.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource) GetValue(ImageLoadingPlaceholderProperty);
            set => SetValue(ImageLoadingPlaceholderProperty, value);
        }

        public ImageShape ImageShape
        {
            get => (ImageShape) GetValue(ImageShapeProperty);
            set => SetValue(ImageShapeProperty, value);
        }

        public double ImageSize
        {
            get => (double) GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        public IList<ITransformation> Transformations
        {
            // Reads go through the key's BindableProperty, because GetValue takes a
            // BindableProperty rather than the key.
            get => (IList<ITransformation>) GetValue(TransformationsProperty.BindableProperty);
            // Setting needs the key, which is why this setter is only usable from inside this
            // class.
            set => SetValue(TransformationsProperty, value);
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Style HeaderLabelStyle
        {
            get { return (Style) GetValue(HeaderLabelStyleProperty); }
            set { SetValue(HeaderLabelStyleProperty, value); }
        }

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode) GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }

        /// <summary>
        /// Show the TorredexLogo, if it is a Torredex card
        /// </summary>
        public bool IsTorredex
        {
            get { return (bool) GetValue(IsTorredexProperty); }
            set { SetValue(IsTorredexProperty, value); }
        }

        /// <summary>
        /// The layout is built first so the bindings exist before the shape is applied.
        /// </summary>
        public ImageTextCardContent()
        {
            InitializeComponent();

            // Needed because the default Unmodified value raises no property-changed callback, so
            // without this call the list would never be assigned here.
            ChangeImageShape();
        }

        /// <summary>
        /// BindableProperty requires a static callback, so the sender is cast back to this control
        /// to update that instance.
        /// </summary>
        private static void OnImageShapeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ImageTextCardContent) bindable).ChangeImageShape();
        }

        /// <summary>
        /// Example: after construction the list is empty; setting Circle adds one
        /// CircleTransformation; switching to Unmodified swaps in a new empty list, and setting
        /// Circle again yields one entry.
        /// </summary>
        void ChangeImageShape()
        {
            switch (ImageShape)
            {
                case ImageShape.Unmodified:
                    Transformations = new List<ITransformation>();
                    break;
                case ImageShape.Circle:
                    // Appends to the current list rather than replacing it, so entries already in
                    // it are kept.
                    Transformations.Add(new CircleTransformation());
                    break;
                default:
                    // Any other enum value raises an exception when the property is assigned,
                    // since this runs from the property callback.
                    throw new ArgumentException($"The given ImageShape ${ImageShape} is not yet supported!");
            }
        }
    }
}
