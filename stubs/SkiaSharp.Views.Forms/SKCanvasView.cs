// Stands in for SkiaSharp.Views.Forms' SKCanvasView. There is no renderer here: the view paints
// on an off-screen raster surface of its own size whenever it is invalidated or resized.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>A view drawn with SkiaSharp in <see cref="OnPaintSurface"/> or the <see cref="PaintSurface"/> event.</summary>
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty = BindableProperty.Create(
            nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)this.GetValue(EnableTouchEventsProperty);
            set => this.SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>Gets the size of the surface last painted, in pixels.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>Paints the view anew (when it has a size).</summary>
        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(this.Width);
            var height = (int)Math.Ceiling(this.Height);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                this.CanvasSize = new SKSize(width, height);
                this.OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        /// <summary>Passes a touch on the view to <see cref="OnTouch"/> when touch events are enabled.</summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (this.EnableTouchEvents)
            {
                this.OnTouch(e);
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            this.PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            this.Touch?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.InvalidateSurface();
        }
    }
}
