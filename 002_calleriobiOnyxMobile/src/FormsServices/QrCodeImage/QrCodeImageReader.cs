/*
 * Lets the user pick a photo and pulls QR code text out of an image file. PickImageAsync returns
 * the picked file's path, or an empty string when nothing is picked. That path can then go to
 * ReadQrCodeFromFile, which gets a luminance source from the injected reader and binarizes it. It
 * then tries ZXing's multi-format reader and falls back to a QR-only decode with extra hints when
 * that gives no result. Exceptions are logged and turned into null, so callers must handle null as
 * well as text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using Xamarin.Essentials;
using ZXing;
using ZXing.Common;

namespace callerio.biOnyx.Mobile.FormsServices.QrCodeImage
{
    public class QrCodeImageReader : IQrCodeImageReader
    {
        private readonly IRgbLuminanceSourceReader rGBLuminanceSourceReader;
        private readonly ILogger<QrCodeImageReader> logger;

        public QrCodeImageReader(IRgbLuminanceSourceReader rGBLuminanceSourceReader,
            ILogger<QrCodeImageReader> logger)
        {
            this.rGBLuminanceSourceReader = rGBLuminanceSourceReader ?? throw new ArgumentNullException(nameof(rGBLuminanceSourceReader));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<string> PickImageAsync()
        {
            var result = await MediaPicker.PickPhotoAsync().ConfigureAwait(true);
            // Waits one second after the picker closes, whether or not a photo was chosen, before
            // the result is examined.
            await Task.Delay(1000).ConfigureAwait(true);
            if (result != null)
            {
                return result.FullPath;
            }

            return string.Empty;
        }

        public string ReadQrCodeFromFile(string path)
        {
            try
            {
                var source = rGBLuminanceSourceReader.GetRGBLuminanceSource(path);
                // HybridBinarizer turns the grey levels into black and white bits, which both
                // decode attempts share.
                var binarybitmap = new BinaryBitmap(new HybridBinarizer(source));
                var decoder = new MultiFormatReader();
                var result = decoder.decode(binarybitmap);
                if (result == null)
                {
                    return DecodeQrCodeVariantPureQRCode(binarybitmap); // try other variant
                }

                return result.Text;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot read QR code from file.");
            }

            // Reached only after an exception; a failed fallback decode returns null from the
            // helper instead of reaching here.
            return null;
        }

        private string DecodeQrCodeVariantPureQRCode(BinaryBitmap binarybitmap)
        {
            // ZXing checks only whether these keys are present, so the values themselves carry no
            // meaning. PURE_BARCODE treats the image as holding nothing but the code, and
            // TRY_HARDER trades speed for more thorough searching.
            var hints = new System.Collections.Generic.Dictionary<DecodeHintType, object>
            {
                {DecodeHintType.TRY_HARDER, new object()},
                {DecodeHintType.PURE_BARCODE, new object()},
            };
            var reader = new ZXing.QrCode.QRCodeReader();
            var result = reader.decode(binarybitmap, hints);
            return result?.Text;
        }
    }
}
