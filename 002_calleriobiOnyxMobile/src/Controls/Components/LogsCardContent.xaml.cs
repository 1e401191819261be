using System;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Controls.Cards;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    /// <summary>
    /// Log card content view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsCardContent : ContentView
    {
        /// <summary>
        /// The image source.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(LogsCardContent));

        /// <summary>
        /// The image loading placeholder.
        /// </summary>
        public static readonly BindableProperty ImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(ImageLoadingPlaceholder),
            typeof(ImageSource),
            typeof(LogsCardContent));

        /// <summary>
        /// The image size.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(
            nameof(ImageSize),
            typeof(double),
            typeof(LogsCardContent),
            40d);

        /// <summary>
        /// The image shape.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty = BindableProperty.Create(
            nameof(ImageShape),
            typeof(ImageShape),
            typeof(LogsCardContent),
            ImageShape.Unmodified,
            propertyChanged: OnImageShapeChanged);

        /// <summary>
        /// The transformations.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty = BindableProperty.CreateReadOnly(
            nameof(Transformations),
            typeof(IList<ITransformation>),
            typeof(LogsCardContent),
            new List<ITransformation>());

        /// <summary>
        /// The identity device image source.
        /// </summary>
        public static readonly BindableProperty IdentityDeviceImageSourceProperty = BindableProperty.Create(
            nameof(IdentityDeviceImageSource),
            typeof(ImageSource),
            typeof(LogsCardContent));

        /// <summary>
        /// The identity device image size.
        /// </summary>
        public static readonly BindableProperty IdentityDeviceImageSizeProperty = BindableProperty.Create(
            nameof(IdentityDeviceImageSize),
            typeof(double),
            typeof(LogsCardContent),
            25d);

        /// <summary>
        /// The details arrow image source.
        /// </summary>
        public static readonly BindableProperty DetailsArrowImageSourceProperty = BindableProperty.Create(
            nameof(DetailsArrowImageSource),
            typeof(ImageSource),
            typeof(LogsCardContent));

        /// <summary>
        /// The details arrow image size.
        /// </summary>
        public static readonly BindableProperty DetailsArrowImageSizeProperty = BindableProperty.Create(
            nameof(DetailsArrowImageSize),
            typeof(double),
            typeof(LogsCardContent),
            25d);

        /// <summary>
        /// The header.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(string),
            typeof(LogsCardContent),
            string.Empty);

        /// <summary>
        /// The header label style.
        /// </summary>
        public static readonly BindableProperty HeaderLabelStyleProperty = BindableProperty.Create(
            nameof(HeaderLabelStyle),
            typeof(Style),
            typeof(LogsCardContent));

        /// <summary>
        /// The event text.
        /// </summary>
        public static readonly BindableProperty EventTextProperty = BindableProperty.Create(
            nameof(EventText),
            typeof(string),
            typeof(LogsCardContent),
            string.Empty);

        /// <summary>
        /// The is busy.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(
            nameof(IsBusy),
            typeof(bool),
            typeof(LogsCardContent),
            false,
            propertyChanged: OnIsBusyChanged);

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="LogsCardContent"/> class.
        /// </summary>
        public LogsCardContent()
        {
            this.InitializeComponent();

            // The propertyChanged callback is not raised for the default value, so with the
            // default Unmodified shape it would never run. This call applies the starting shape,
            // and it comes after InitializeComponent so the template is already in place.
            this.ChangeImageShape();
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            // The ImageSourceConverter attribute lets XAML give this property as a plain string,
            // such as a file name or URI.
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the image loading placeholder.
        /// </summary>
        /// <value>
        /// The image loading placeholder.
        /// </value>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource)this.GetValue(ImageLoadingPlaceholderProperty);
            set => this.SetValue(ImageLoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Gets or sets the image size.
        /// </summary>
        /// <value>
        /// The image size.
        /// </value>
        public double ImageSize
        {
            get => (double)this.GetValue(ImageSizeProperty);
            set => this.SetValue(ImageSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the image shape.
        /// </summary>
        /// <value>
        /// The image shape.
        /// </value>
        public ImageShape ImageShape
        {
            get => (ImageShape)this.GetValue(ImageShapeProperty);
            set => this.SetValue(ImageShapeProperty, value);
        }

        /// <summary>
        /// Gets or sets the transformations.
        /// </summary>
        /// <value>
        /// The transformations.
        /// </value>
        public IList<ITransformation> Transformations
        {
            // The key cannot be passed to GetValue, so reads go through the BindableProperty it
            // wraps.
            get => (IList<ITransformation>)this.GetValue(TransformationsProperty.BindableProperty);
            // Transformations is read-only, so it can only be set through its key. Passing the
            // plain property to SetValue would throw.
            set => this.SetValue(TransformationsProperty, value);
        }

        /// <summary>
        /// Gets or sets the identity device image source.
        /// </summary>
        /// <value>
        /// The identity device image source.
        /// </value>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource IdentityDeviceImageSource
        {
            get => (ImageSource)this.GetValue(IdentityDeviceImageSourceProperty);
            set => this.SetValue(IdentityDeviceImageSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the identity device image size.
        /// </summary>
        /// <value>
        /// The identity device image size.
        /// </value>
        public double IdentityDeviceImageSize
        {
            get => (double)this.GetValue(IdentityDeviceImageSizeProperty);
            set => this.SetValue(IdentityDeviceImageSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the details arrow image source.
        /// </summary>
        /// <value>
        /// The details arrow image source.
        /// </value>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource DetailsArrowImageSource
        {
            get => (ImageSource)this.GetValue(DetailsArrowImageSourceProperty);
            set => this.SetValue(DetailsArrowImageSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the details arrow image size.
        /// </summary>
        /// <value>
        /// The details arrow image size.
        /// </value>
        public double DetailsArrowImageSize
        {
            get => (double)this.GetValue(DetailsArrowImageSizeProperty);
            set => this.SetValue(DetailsArrowImageSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the header label style.
        /// </summary>
        /// <value>
        /// The header label style.
        /// </value>
        public Style HeaderLabelStyle
        {
            get => (Style)this.GetValue(HeaderLabelStyleProperty);
            set => this.SetValue(HeaderLabelStyleProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// Gets or sets the event text.
        /// </summary>
        /// <value>
        /// The event text.
        /// </value>
        public string EventText
        {
            get => (string)this.GetValue(EventTextProperty);
            set => this.SetValue(EventTextProperty, value);
        }

        /// <summary>
        /// Static because BindableProperty.Create takes a static delegate, so per-instance work is
        /// forwarded to ChangeImageShape.
        /// </summary>
        private static void OnImageShapeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var logsCardContent = (LogsCardContent)bindable;
            // The callback only gets the BindableObject, so the instance is recovered by a cast.
            // This class registers the callback only for its own ImageShapeProperty, so the cast
            // holds.
            logsCardContent.ChangeImageShape();
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // IsBusy is a bool property, so newValue is always a bool here.
            var isBusy = (bool)newValue;
            // These state names must match the VisualStateGroup states defined for this view.
            // GoToState returns false and changes nothing when no state has the name. As with
            // ImageShape, the default false never raises this callback, so the Normal state is not
            // entered at construction.
            VisualStateManager.GoToState((LogsCardContent)bindable, isBusy ? "IsBusy" : "Normal");
        }

        private void ChangeImageShape()
        {
            switch (this.ImageShape)
            {
                case ImageShape.Unmodified:
                    // Unmodified swaps in a fresh empty list instead of clearing the current one.
                    this.Transformations = new List<ITransformation>();
                    break;
                case ImageShape.Circle:
                    // Circle adds to whatever list Transformations holds at the moment, so that
                    // list must accept Add. Changing the shape from Unmodified to Circle adds one
                    // CircleTransformation to the list Unmodified assigned.
                    this.Transformations.Add(new CircleTransformation());
                    break;
                default:
                    // Any ImageShape other than Unmodified and Circle throws. That happens in the
                    // constructor or in the property setter that triggered the change.
                    throw new ArgumentException($"The given ImageShape ${this.ImageShape} is not yet supported!");
            }
        }
    }
}
