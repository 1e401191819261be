/*
 * Exposes a bindable busy flag, an overlay color and an indicator height on a content view whose
 * layout comes from its compiled XAML, so pages can set or bind these values.
 */
using callerio.biOnyx.Mobile.Helper;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class BusyIndicatorOverlayContainer : ContentView
    {
        /// <summary>
        /// Until it is set or bound, IsBusy reads false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BusyIndicatorOverlayContainer), false);
        /// <summary>
        /// The default color is fetched only once, when the type is initialized, and that single
        /// value is the default for every instance.
        /// </summary>
        public static readonly BindableProperty OverlayBackgroundColorProperty = BindableProperty.Create(nameof(OverlayBackgroundColor), typeof(Color), typeof(BusyIndicatorOverlayContainer), ResourceLocalizer.GetResourceByName("BackgroundColor"));
        /// <summary>
        /// The default is written as 80.0 so it is a double, matching the property's declared type.
        /// </summary>
        public static readonly BindableProperty IndicatorHeightRequestProperty = BindableProperty.Create(nameof(IndicatorHeightRequest), typeof(double), typeof(BusyIndicatorOverlayContainer), 80.0);

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public Color OverlayBackgroundColor
        {
            get { return (Color)GetValue(OverlayBackgroundColorProperty); }
            set { SetValue(OverlayBackgroundColorProperty, value); }
        }

        public double IndicatorHeightRequest
        {
            get { return (double)GetValue(IndicatorHeightRequestProperty); }
            set { SetValue(IndicatorHeightRequestProperty, value); }
        }

        public BusyIndicatorOverlayContainer()
        {
            InitializeComponent();
        }
    }
}
