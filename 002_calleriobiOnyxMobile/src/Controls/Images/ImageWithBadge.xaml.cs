/*
 * Holds the bindable state of a XAML control that pairs a main image with an optional badge image,
 * each with its own source, loading placeholder, size and opacity, plus a busy flag and a shared
 * list of FFImageLoading transformations. Each public property is a typed wrapper that reads and
 * writes a static bindable property, so values can come from markup, styles or bindings. The
 * constructor settles the badge size before the compiled XAML is loaded, so markup and later
 * bindings can still replace it.
 */
namespace callerio.biOnyx.Mobile.Controls.Images
{
    using System.Collections.Generic;
    using FFImageLoading.Work;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageWithBadge
    {
        #region Constant Fields

        /// <summary>
        /// Badge size used both as the bindable default and by the constructor fallback, so the two
        /// paths agree on 28.
        /// </summary>
        private const double DefaultBadgeSize = 28;

        #endregion

        #region Constructors

        public ImageWithBadge()
        {
            // The check runs before any markup is applied, so it sees the bindable default of 28
            // unless that default were zero; in that case 28 is assigned locally.
            if (this.BadgeImageSize == 0)
            {
                this.BadgeImageSize = DefaultBadgeSize;
            }

            // Loads the compiled XAML after the badge size is settled; any BadgeImageSize set in
            // that markup or bound afterward overrides the 28.
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The converter lets XAML attributes give the source as a string that is turned into an
        /// ImageSource.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource)this.GetValue(ImageLoadingPlaceholderProperty);
            set => this.SetValue(ImageLoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Defaults to 40 when nothing is set; the badge size is kept separately, defaulting to 28.
        /// </summary>
        public double ImageSize
        {
            get => (double)this.GetValue(ImageSizeProperty);
            set => this.SetValue(ImageSizeProperty, value);
        }

        /// <summary>
        /// Defaults to 1 through ImageOpacityProperty; the getter casts directly, so the stored
        /// value must be a double.
        /// </summary>
        public double ImageOpacity
        {
            get => (double)this.GetValue(ImageOpacityProperty);
            set => this.SetValue(ImageOpacityProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource BadgeImageSource
        {
            get => (ImageSource)this.GetValue(BadgeImageSourceProperty);
            set => this.SetValue(BadgeImageSourceProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource BadgeImageLoadingPlaceholder
        {
            get => (ImageSource)this.GetValue(BadgeImageLoadingPlaceholderProperty);
            set => this.SetValue(BadgeImageLoadingPlaceholderProperty, value);
        }

        public double BadgeImageSize
        {
            get => (double)this.GetValue(BadgeImageSizeProperty);
            set => this.SetValue(BadgeImageSizeProperty, value);
        }

        public double BadgeImageOpacity
        {
            get => (double)this.GetValue(BadgeImageOpacityProperty);
            set => this.SetValue(BadgeImageOpacityProperty, value);
        }

        /// <summary>
        /// Defaults to false; nothing in this class ties it to whether BadgeImageSource is set.
        /// </summary>
        public bool HasBadge
        {
            get => (bool)this.GetValue(HasBadgeProperty);
            set => this.SetValue(HasBadgeProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        public IList<ITransformation> Transformations
        {
            // The getter needs the BindableProperty behind the key, while the setter passes the
            // key itself, since only the key permits writing a read-only property.
            get => (IList<ITransformation>)this.GetValue(TransformationsProperty.BindableProperty);
            set => this.SetValue(TransformationsProperty, value);
        }

        /// <summary>
        /// Each property is registered with BindingMode.OneWay, so values flow from a binding
        /// source into the control and not back.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(ImageWithBadge),
            null,
            BindingMode.OneWay
        );

        public static readonly BindableProperty ImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(ImageLoadingPlaceholder),
            typeof(ImageSource),
            typeof(ImageWithBadge),
            null,
            BindingMode.OneWay
        );

        /// <summary>
        /// The default is written as 40d so it is stored as a double; an int literal would fail the
        /// type check for a double property.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(
            nameof(ImageSize),
            typeof(double),
            typeof(ImageWithBadge),
            40d,
            BindingMode.OneWay
        );

        public static readonly BindableProperty ImageOpacityProperty = BindableProperty.Create(
            nameof(ImageOpacity),
            typeof(double),
            typeof(ImageWithBadge),
            1d,
            BindingMode.OneWay
        );

        public static readonly BindableProperty BadgeImageSourceProperty = BindableProperty.Create(
            nameof(BadgeImageSource),
            typeof(ImageSource),
            typeof(ImageWithBadge),
            null,
            BindingMode.OneWay
        );

        public static readonly BindableProperty BadgeImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(BadgeImageLoadingPlaceholder),
            typeof(ImageSource),
            typeof(ImageWithBadge),
            null,
            BindingMode.OneWay
        );

        /// <summary>
        /// Same constant as the constructor fallback, so a control with no badge size given ends at
        /// 28.
        /// </summary>
        public static readonly BindableProperty BadgeImageSizeProperty = BindableProperty.Create(
            nameof(BadgeImageSize),
            typeof(double),
            typeof(ImageWithBadge),
            DefaultBadgeSize,
            BindingMode.OneWay
        );

        public static readonly BindableProperty BadgeImageOpacityProperty = BindableProperty.Create(
            nameof(BadgeImageOpacity),
            typeof(double),
            typeof(ImageWithBadge),
            1d,
            BindingMode.OneWay
        );

        /// <summary>
        /// default(bool) makes the badge flag start as false.
        /// </summary>
        public static readonly BindableProperty HasBadgeProperty = BindableProperty.Create(
            nameof(HasBadge),
            typeof(bool),
            typeof(ImageWithBadge),
            default(bool),
            BindingMode.OneWay
        );

        /// <summary>
        /// Read-only from outside, so callers add to the returned list instead of replacing it. The
        /// default list is created per control, so each control gets its own list object. The
        /// template applies the same list to both the main image and the badge.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty = BindableProperty.CreateReadOnly(
            nameof(Transformations),
            typeof(IList<ITransformation>),
            typeof(ImageWithBadge),
            null,
            defaultValueCreator: bindable => new List<ITransformation>()
        );

        /// <summary>
        /// Leaves out the binding mode argument, so it uses the default of BindableProperty.Create
        /// instead of the explicit OneWay given to the other properties; starts as false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(
            nameof(IsBusy),
            typeof(bool),
            typeof(ImageWithBadge),
            false
        );

        #endregion
    }
}
