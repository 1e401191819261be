/*
 * A Xamarin.Forms card view with a bindable Header string, so XAML bindings and styles can set it;
 * its layout comes from compiled XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlusCard : ContentView
    {
        /// <summary>
        /// No default value is given, so Header stays null until something sets it.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(string),
            typeof(PlusCard)
        );

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public PlusCard()
        {
            InitializeComponent();
        }
    }
}
