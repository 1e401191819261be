/*
 * A XAML markup extension that turns an asset name into a platform-specific PNG path.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.XamlExtensions
{
    [ContentProperty(nameof(AssetName))]
    public class AssetLocalizerExtension : IMarkupExtension
    {
        public string AssetName { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing name fails when the XAML loads, not later as a broken image.
            if (string.IsNullOrEmpty(AssetName))
                throw new ArgumentException("AssetName cannot be empty!");

            return ParseAssetName(AssetName);
        }

        public static string ParseAssetName(string assetName)
        {
            // For the name "logo" this gives "Assets/Images/logo.png" on UWP and "logo.png" on any
            // other platform.
            return Xamarin.Forms.Device.RuntimePlatform switch
            {
                "UWP" => "Assets/Images/" + assetName + ".png",
                _ => assetName + ".png",
            };
        }
    }
}
