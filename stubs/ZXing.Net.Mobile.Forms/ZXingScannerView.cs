// Stands in for ZXing.Net.Mobile.Forms' ZXingScannerView. No camera or renderer here: a result
// comes in through RaiseScanResult, as the platform scanner would report it.
using System.Windows.Input;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>A camera view that looks for bar codes while scanning and analysing.</summary>
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty ResultProperty = BindableProperty.Create(
            nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(
            nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)this.GetValue(IsScanningProperty);
            set => this.SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)this.GetValue(IsAnalyzingProperty);
            set => this.SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)this.GetValue(ResultProperty);
            set => this.SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)this.GetValue(ScanResultCommandProperty);
            set => this.SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>
        /// Reports a scanned code: while scanning and analysing, sets <see cref="Result"/>, raises
        /// <see cref="OnScanResult"/> and runs <see cref="ScanResultCommand"/> with the result.
        /// </summary>
        public void RaiseScanResult(Result result)
        {
            if (!this.IsScanning || !this.IsAnalyzing)
            {
                return;
            }

            this.Result = result;
            this.OnScanResult?.Invoke(result);
            if (this.ScanResultCommand?.CanExecute(result) == true)
            {
                this.ScanResultCommand.Execute(result);
            }
        }
    }
}
