// Stands in for SkiaSharp.Views.Forms' SKTouchEventArgs.
using System;

namespace SkiaSharp.Views.Forms
{
    /// <summary>A touch on an <see cref="SKCanvasView"/>, at a point in pixels.</summary>
    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKPoint location)
        {
            this.Location = location;
        }

        public SKPoint Location { get; }

        public bool Handled { get; set; }
    }
}
