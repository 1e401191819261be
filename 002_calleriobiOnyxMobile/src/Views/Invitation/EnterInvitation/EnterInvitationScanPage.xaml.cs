/*
 * Builds a camera-based QR scanner on a Xamarin.Forms page once the binding context is set and
 * camera permission is granted. The scanner's state, decoded result and completion command are
 * bound to the view model; if permission is refused, a message label is shown instead. Prism
 * navigation callbacks remove the QR stack layout's children when the page is left and put them
 * back on return. On return, the scanner container's height is also set to its current width.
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

namespace callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterInvitationScanPage : BasePage, INavigatedAware
    {
        private readonly IQrCodeNativeService qrCodeNativeService;
        private EnterInvitationScanPageViewModel enterInvitationScanPageViewModel;

        /// <summary>
        /// Snapshot of the QR stack layout's children taken when navigating away; it stays null
        /// until the first OnNavigatedFrom, so the first OnNavigatedTo restores nothing.
        /// </summary>
        private IList<View> stackChildrenBefore;

        public ZXingScannerView Scanner { get; set; }

        public EnterInvitationScanPage(IQrCodeNativeService qrCodeNativeService)
        {
            this.qrCodeNativeService = qrCodeNativeService ?? throw new ArgumentNullException(nameof(qrCodeNativeService));
            InitializeComponent();
        }

        private async Task<bool> CheckCameraPermissionAsync()
        {
            try
            {
                var status = await Permissions.RequestAsync<Permissions.Camera>().ConfigureAwait(true);

                // Any status other than Granted counts as refusal, and so does any exception
                // thrown by the request below.
                if (status != PermissionStatus.Granted)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // ToList copies the children first, because Clear on the next line empties the live
            // collection.
            stackChildrenBefore = qrCodeStackLayout.Children.ToList();
            qrCodeStackLayout.Children.Clear();
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (stackChildrenBefore != null)
            {
                foreach (var children in stackChildrenBefore)
                {
                    qrCodeStackLayout.Children.Add(children);
                }
            }
            // Matching height to width makes the scanner area square, for example 360 wide gives
            // 360 high.
            scannerViewSL.HeightRequest = scannerViewSL.Width;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as cast yields null for any other context type, and SetViewAsync then adds
            // nothing.
            enterInvitationScanPageViewModel = BindingContext as EnterInvitationScanPageViewModel;
            await SetViewAsync().ConfigureAwait(true);            
        }
        
        private async Task SetViewAsync()
        {
            if (enterInvitationScanPageViewModel != null)
            {
                if (await CheckCameraPermissionAsync().ConfigureAwait(true))
                {
                    await Task.Delay(10).ConfigureAwait(true);
                    Scanner = new ZXingScannerView()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    // Binding IsAnalyzing and IsScanning to the same IsScanning property starts or
                    // stops the camera and the decoding together; the explicit source keeps the
                    // bindings off the scanner's own BindingContext.
                    Scanner.SetBinding(ZXingScannerView.IsAnalyzingProperty, new Binding(nameof(enterInvitationScanPageViewModel.IsScanning), converter: null, source: enterInvitationScanPageViewModel));
                    Scanner.SetBinding(ZXingScannerView.IsScanningProperty, new Binding(nameof(enterInvitationScanPageViewModel.IsScanning), converter: null, source: enterInvitationScanPageViewModel));
                    // ScanFinishedCommand receives the decoded result when a code is read.
                    Scanner.SetBinding(ZXingScannerView.ResultProperty, new Binding(nameof(enterInvitationScanPageViewModel.Result), converter: null, source: enterInvitationScanPageViewModel));
                    Scanner.SetBinding(ZXingScannerView.ScanResultCommandProperty, new Binding(nameof(enterInvitationScanPageViewModel.ScanFinishedCommand), converter: null, source: enterInvitationScanPageViewModel));

                    scannerViewSL.Children.Add(Scanner);

                    // The native handler runs only after the scanner has been added to the layout.
                    qrCodeNativeService.NativeHandler();
                }
                else
                {
                    // The fallback label borrows titleText's style so it matches the page heading.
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
