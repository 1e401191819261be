/*
 * Hosts a ZXing QR scanner on a Xamarin.Forms page and keeps its layout across Prism navigation.
 * When the binding context becomes a ScanQrCodePageViewModel, the page requests camera permission.
 * If permission is granted, it builds a scanner view in code, binds it to that view model, adds it
 * to scannerViewSL and invokes the native QR service. If not, it shows a centered permission
 * message instead. On navigating away it saves and removes the children of qrCodeStackLayout, and
 * on returning it re-adds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.QrCode;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrCodePage : BasePage, INavigatedAware
    {
        /// <summary>
        /// Required dependency; the constructor throws ArgumentNullException when it is null.
        /// </summary>
        private readonly IQrCodeNativeService qrCodeNativeService;

        public ZXingScannerView Scanner
        {
            get;
            set;
        }

        private ScanQrCodePageViewModel scanQrCodePageViewModel;
        /// <summary>
        /// Stays null until the first OnNavigatedFrom, so OnNavigatedTo restores nothing before the
        /// page has been left once.
        /// </summary>
        private IList<View> stackChildrenBefore;

        public ScanQrCodePage(IQrCodeNativeService qrCodeNativeService)
        {
            this.qrCodeNativeService = qrCodeNativeService ?? throw new ArgumentNullException(nameof(qrCodeNativeService));
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only for a Granted status; any other status, or any exception from the
        /// request, yields false, which makes SetViewAsync show the message label.
        /// </summary>
        private async Task<bool> CheckCameraPermissionAsync()
        {
            try
            {
                var status = await Permissions.RequestAsync<Permissions.Camera>().ConfigureAwait(true);
                if (status != PermissionStatus.Granted)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // ToList takes a separate copy first; keeping a reference to Children itself would
            // leave nothing to restore after Clear.
            stackChildrenBefore = qrCodeStackLayout.Children.ToList();
            qrCodeStackLayout.Children.Clear();
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (stackChildrenBefore != null)
                foreach (var child in stackChildrenBefore)
                    qrCodeStackLayout.Children.Add(child);
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast gives null for any other context type, and SetViewAsync then adds nothing;
            // every context change runs SetViewAsync again.
            scanQrCodePageViewModel = BindingContext as ScanQrCodePageViewModel;
            await SetViewAsync().ConfigureAwait(true);
        }

        private async Task SetViewAsync()
        {
            if (scanQrCodePageViewModel != null)
            {
                if (await CheckCameraPermissionAsync().ConfigureAwait(true))
                {
                    await Task.Delay(10).ConfigureAwait(true);
                    Scanner = new ZXingScannerView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    // Each binding names the view model as its source, so it does not depend on
                    // the scanner's inherited BindingContext; IsAnalyzing and IsScanning both
                    // follow IsScanning, so one flag drives camera and decoding together.
                    Scanner.SetBinding(ZXingScannerView.IsAnalyzingProperty, new Binding(nameof(ScanQrCodePageViewModel.IsScanning), BindingMode.Default, null, null, null, scanQrCodePageViewModel));
                    Scanner.SetBinding(ZXingScannerView.IsScanningProperty, new Binding(nameof(ScanQrCodePageViewModel.IsScanning), BindingMode.Default, null, null, null, scanQrCodePageViewModel));
                    Scanner.SetBinding(ZXingScannerView.ResultProperty, new Binding(nameof(ScanQrCodePageViewModel.Result), BindingMode.Default, null, null, null, scanQrCodePageViewModel));
                    Scanner.SetBinding(ZXingScannerView.ScanResultCommandProperty, new Binding(nameof(ScanQrCodePageViewModel.ScanFinishedCommand), BindingMode.Default, null, null, null, scanQrCodePageViewModel));

                    scannerViewSL.Children.Add(Scanner);

                    // Use native features for device
                    qrCodeNativeService.NativeHandler();
                }
                else
                {
                    // Reuses the style of the titleText element so the message matches the page
                    // title.
                    scannerViewSL.Children.Add(new Label
                    {
                        Text = Translations.CameraPermissionNotGranted,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Style = titleText.Style
                    });
                }
            }
        }
    }
}
