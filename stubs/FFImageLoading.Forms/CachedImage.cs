// Stands in for FFImageLoading.Forms' CachedImage: a Forms Image (no renderer) with the loader's settings.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An image loaded through the image cache, with a placeholder, retries and transformations.</summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(
            nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(
            nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(
            nameof(RetryCount), typeof(int), typeof(CachedImage), 3);

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(
            nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(
            nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null,
            defaultValueCreator: b => new List<ITransformation>());

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)this.GetValue(LoadingPlaceholderProperty);
            set => this.SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)this.GetValue(ErrorPlaceholderProperty);
            set => this.SetValue(ErrorPlaceholderProperty, value);
        }

        public int RetryCount
        {
            get => (int)this.GetValue(RetryCountProperty);
            set => this.SetValue(RetryCountProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)this.GetValue(DownsampleToViewSizeProperty);
            set => this.SetValue(DownsampleToViewSizeProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)this.GetValue(TransformationsProperty);
            set => this.SetValue(TransformationsProperty, value);
        }
    }
}
