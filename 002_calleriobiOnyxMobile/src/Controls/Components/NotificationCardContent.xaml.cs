/*
 * Defines a card body for notifications, exposing as bindable properties the image, optional
 * navigation image, header text and style, line-break mode and left border colour that its XAML
 * binds to. The image shape drives the image's transformation list: both the constructor and the
 * ImageShape change callback route through ChangeImageShape, which either replaces the list with
 * an empty one or adds a circle transformation to it. Transformations is read-only to outside code
 * and can only be assigned inside this class through its property key.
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
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    [SuppressMessage("ReSharper", "HeuristicUnreachableCode")]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationCardContent
    {
        public NotificationCardContent()
        {
            InitializeComponent();
            // A property-changed callback fires only when a value changes, so the default
            // Unmodified shape would otherwise never run ChangeImageShape; this call assigns the
            // instance its own empty Transformations list.
            ChangeImageShape();
        }
        
        /// <summary>
        /// Identifies the ImageSource property.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(NotificationCardContent),
            null);
        
        /// <summary>
        /// Identifies the ImageLoadingPlaceholder property.
        /// </summary>
        public static readonly BindableProperty ImageLoadingPlaceholderProperty = BindableProperty.Create(
            nameof(ImageLoadingPlaceholder),
            typeof(ImageSource),
            typeof(NotificationCardContent),
            null);
        
        /// <summary>
        /// Defaults to Unmodified; every later change calls OnImageShapeChanged, which rebuilds or
        /// extends Transformations.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty = BindableProperty.Create(
            nameof(ImageShape),
            typeof(ImageShape),
            typeof(NotificationCardContent),
            ImageShape.Unmodified,
            propertyChanged: OnImageShapeChanged);

        /// <summary>
        /// Default image size is 40.0 device-independent units.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create( 
            nameof(ImageSize), 
            typeof(double),
            typeof(NotificationCardContent), 
            40.0);
        
        /// <summary>
        /// Created read-only, so only code holding this key, which is this class, can assign the
        /// value; readers go through TransformationsProperty.BindableProperty.
        /// </summary>
        public static readonly BindablePropertyKey TransformationsProperty = BindableProperty.CreateReadOnly( 
            nameof(Transformations), 
            typeof(IList<ITransformation>),
            typeof(NotificationCardContent), 
            new List<ITransformation>());
        
        public static readonly BindableProperty NavigationImageSourceProperty = BindableProperty.Create(
            nameof(NavigationImageSource),
            typeof(ImageSource),
            typeof(NotificationCardContent),
            null);

        /// <summary>
        /// The navigation image defaults to 25.0 units and, through the next property, to visible.
        /// </summary>
        public static readonly BindableProperty NavigationImageSizeProperty = BindableProperty.Create(
            nameof(NavigationImageSize),
            typeof(double),
            typeof(NotificationCardContent),
            25.0);
        
        public static readonly BindableProperty NavigationImageIsVisibleProperty = BindableProperty.Create(
            nameof(NavigationImageIsVisible),
            typeof(bool),
            typeof(NotificationCardContent),
            true);
        
        /// <summary>
        /// Defaults to string.Empty rather than null.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(string),
            typeof(NotificationCardContent),
            string.Empty);
        
        public static readonly BindableProperty HeaderLabelStyleProperty = BindableProperty.Create(
            nameof(HeaderLabelStyle),
            typeof(Style),
            typeof(NotificationCardContent));
        
        /// <summary>
        /// Defaults to TailTruncation, so header text that does not fit is cut at its end.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(
            nameof(LineBreakMode),
            typeof(LineBreakMode),
            typeof(ListCardContent),
            LineBreakMode.TailTruncation);
        
        /// <summary>
        /// Defaults to Color.Accent.
        /// </summary>
        public static readonly BindableProperty LeftBorderColorProperty = BindableProperty.Create(
            nameof(LeftBorderColor),
            typeof(Color),
            typeof(NotificationCardContent),
            Color.Accent);

        /// <summary>
        /// The ImageSourceConverter lets XAML set this from a plain string, such as a file name or
        /// URI.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageLoadingPlaceholder
        {
            get => (ImageSource)GetValue(ImageLoadingPlaceholderProperty);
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
            // Reads through the public BindableProperty wrapped by the read-only key, since the
            // key itself is not readable by GetValue.
            get => (IList<ITransformation>) GetValue(TransformationsProperty.BindableProperty);
            // Setting through the key is what allows this class to replace the read-only value;
            // callers outside the class cannot use this setter's key.
            set => SetValue(TransformationsProperty, value);
        }
        
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource NavigationImageSource
        {
            get => (ImageSource) GetValue(NavigationImageSourceProperty);
            set => SetValue(NavigationImageSourceProperty, value);
        }
        
        public double NavigationImageSize
        {
            get => (double) GetValue(NavigationImageSizeProperty);
            set => SetValue(NavigationImageSizeProperty, value);
        }
        
        public bool NavigationImageIsVisible
        {
            get => (bool) GetValue(NavigationImageIsVisibleProperty);
            set => SetValue(NavigationImageIsVisibleProperty, value);
        }
        
        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        
        public Style HeaderLabelStyle
        {
            get => (Style) GetValue(HeaderLabelStyleProperty);
            set => SetValue(HeaderLabelStyleProperty, value);
        }
        
        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode) GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }
        
        public Color LeftBorderColor
        {
            get => (Color) GetValue(LeftBorderColorProperty);
            set => SetValue(LeftBorderColorProperty, value);
        }
        
        /// <summary>
        /// Static as BindableProperty requires; it casts back to the owning instance and recomputes
        /// its transformations.
        /// </summary>
        private static void OnImageShapeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NotificationCardContent)bindable).ChangeImageShape();
        }

        /// <summary>
        /// Maps the current ImageShape onto the image transformation list used by the image loader.
        /// </summary>
        private void ChangeImageShape()
        {
            switch (ImageShape)
            {
                case ImageShape.Unmodified:
                    // Replaces the list rather than clearing it, so any CircleTransformation added
                    // earlier is dropped: for example Circle then Unmodified leaves an empty list.
                    Transformations = new List<ITransformation>();
                    break;
                case ImageShape.Circle:
                    // Adds to the current list in place instead of assigning a new one; after the
                    // constructor set an empty list, switching Unmodified to Circle leaves exactly
                    // one CircleTransformation.
                    Transformations.Add(new CircleTransformation());
                    break;
                default:
                    // Any shape other than Unmodified or Circle throws, and because this also runs
                    // from the constructor and the change callback, the exception reaches whoever
                    // set the shape.
                    throw new ArgumentException($"The given ImageShape ${ImageShape} is not yet supported!");
            }
        }
    }
}
