/*
 * A reusable Xamarin.Forms card view that exposes an image, a main text, a sub text, a command and
 * the image's height and width as bindable properties, so a page can fill it from XAML or through
 * bindings. Each CLR property only reads or writes its registered BindableProperty, so values set
 * in code and bound values share one store. Every property defaults to OneWay binding, so changes
 * flow from the binding source into the card only. The layout itself comes from the compiled XAML
 * loaded in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    //Button ist leer 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentificationCardContent : ContentView
    {
        /// <summary>
        /// Registered under the name IdentificationImage with a null default, so the card shows no
        /// image until one is set or bound.
        /// </summary>
        public static readonly BindableProperty IdentificationImageProperty =
        BindableProperty.Create(
           nameof(IdentificationImage),
           typeof(ImageSource),
           typeof(IdentificationCardContent),
           defaultValue: null,
           defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The converter lets a XAML attribute give the image as a string, such as a file name or
        /// URI, which is turned into an ImageSource.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource IdentificationImage
        {
            // Casts the stored object back, giving null while nothing has been set.
            get { return (ImageSource)GetValue(IdentificationImageProperty); }
            set { SetValue(IdentificationImageProperty, value); }
        }

        public static readonly BindableProperty IdentificationTextProperty =
         BindableProperty.Create(
            nameof(IdentificationText),
            typeof(string),
            typeof(IdentificationCardContent),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Main caption of the card, null by default.
        /// </summary>
        public string IdentificationText
        {
            get { return (string)GetValue(IdentificationTextProperty); }
            set { SetValue(IdentificationTextProperty, value); }
        }

        public static readonly BindableProperty IdentificationSubTextProperty =
        BindableProperty.Create(
           nameof(IdentificationSubText),
           typeof(string),
           typeof(IdentificationCardContent),
           defaultValue: null,
           defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Secondary line of text, null by default.
        /// </summary>
        public string IdentificationSubText
        {
            get { return (string)GetValue(IdentificationSubTextProperty); }
            set { SetValue(IdentificationSubTextProperty, value); }
        }

        /// <summary>
        /// Registered under the name CommandButton, which XAML attributes and bindings use, even
        /// though the field is called CommandProperty.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(
           nameof(CommandButton),
           typeof(System.Windows.Input.ICommand),
           typeof(IdentificationCardContent),
           defaultValue: null,
           defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Command for the card's XAML to run, null until one is set or bound.
        /// </summary>
        public System.Windows.Input.ICommand CommandButton
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty ImageHeightProperty =
        BindableProperty.Create(
            nameof(ImageHeight),
            typeof(double),
            typeof(IdentificationCardContent),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Height and width values for the XAML to bind the image size to.
        /// </summary>
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public static readonly BindableProperty ImageWidthProperty =
        BindableProperty.Create(
            nameof(ImageWidth),
            typeof(double),
            typeof(IdentificationCardContent),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public IdentificationCardContent()
        {
            // Builds the visual tree from the compiled XAML, so it must run before the view is
            // shown.
            InitializeComponent();
        }
    }
}
