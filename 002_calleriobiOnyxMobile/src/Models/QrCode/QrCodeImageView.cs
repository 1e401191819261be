using System.IO;
using SkiaSharp;
using SkiaSharp.QrCode;
using SkiaSharp.QrCode.Image;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Models.QrCode
{
    public class QrCodeImageView : Image
    {
        private const int QrCodeBorderSize = 20;

        public static readonly BindableProperty QrCodeValueProperty = BindableProperty.Create(
            nameof(QrCodeValue),
            typeof(string),
            typeof(QrCodeImageView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: QrCodeValueChanged);

        /// <summary>
        /// Changing EccLevel alone does not regenerate the image; only a change of QrCodeValue
        /// does.
        /// </summary>
        public static readonly BindableProperty EccLevelProperty = BindableProperty.Create(
            nameof(EccLevel),
            typeof(ECCLevel),
            typeof(QrCodeImageView),
            defaultValue: ECCLevel.L,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Builds a new PNG each time the value changes, using the size and ECC level set at that
        /// moment. Non-string values, including null, leave the current image as it is.
        /// </summary>
        private static void QrCodeValueChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            if (newValue is string s)
            {
                var qrCodeImageView = (QrCodeImageView)bindable;

                // The requested size minus the border is used. For example, a 200x200 request
                // gives a 180x180 code. If WidthRequest is unset (-1), the result is negative, so
                // set the size before the value.
                var qrCodeImageSize = new Vector2Slim(
                                                              (int)qrCodeImageView.WidthRequest - QrCodeBorderSize,
                                                              (int)qrCodeImageView.HeightRequest - QrCodeBorderSize);
                
                var qrCodeImage = new SkiaSharp.QrCode.Image.QrCode(
                                                     s,
                                                     qrCodeImageSize,
                                                     SKEncodedImageFormat.Png);

                MemoryStream memoryStream = new MemoryStream();
                qrCodeImage.GenerateImage(memoryStream, true, qrCodeImageView.EccLevel);
                // The stream is rewound so the image loader reads from the start. The same stream
                // instance is returned on every call to the factory.
                memoryStream.Position = 0;
                
                if (bindable is Image image)
                {
                    image.Source = ImageSource.FromStream(() => memoryStream);
                }
            }
        }

        public string QrCodeValue
        {
            get => (string) GetValue(QrCodeValueProperty);
            set => SetValue(QrCodeValueProperty, value);
        }
        
        public ECCLevel EccLevel
        {
            get => (ECCLevel) GetValue(EccLevelProperty);
            set => SetValue(EccLevelProperty, value);
        }
    }
}
