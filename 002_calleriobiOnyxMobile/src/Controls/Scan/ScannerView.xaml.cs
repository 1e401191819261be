/*
 * Scanner view whose result handler ends the scan once a result carrying text arrives, turning off
 * both analysing and scanning so later frames are not processed.
 */
using System.Diagnostics.CodeAnalysis;
using Shiny;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace callerio.biOnyx.Mobile.Controls.Scan
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerView : ZXingScannerView
    {
        public ScannerView()
        {
            InitializeComponent();
        }

        protected void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            // Null results and results with empty text leave the scanner running.
            if (result is null || result.Text.IsEmpty())
                return;
            
            IsAnalyzing = false;
            IsScanning = false;
        }
    }
}
