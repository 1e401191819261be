// Stands in for Xamarin.Essentials' MediaPicker (picking a photo from the gallery): this machine
// has no gallery; the photo the user picks is the file named by the environment variable
// MEDIA_PICKER_PHOTO, and without one the user cancels the picker.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        /// <summary>
        /// The picked photo; null when the user cancels.
        /// </summary>
        public static Task<FileResult> PickPhotoAsync()
        {
            string path = Environment.GetEnvironmentVariable("MEDIA_PICKER_PHOTO");
            return Task.FromResult(!string.IsNullOrWhiteSpace(path) && File.Exists(path) ? new FileResult(Path.GetFullPath(path)) : null);
        }
    }
}
