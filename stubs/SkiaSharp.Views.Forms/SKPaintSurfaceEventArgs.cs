// Stands in for SkiaSharp.Views.Forms' SKPaintSurfaceEventArgs.
using System;

namespace SkiaSharp.Views.Forms
{
    /// <summary>The surface to paint on and its description.</summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            this.Surface = surface;
            this.Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
