/*
 * Fills its canvas with one pill-shaped rectangle in a bindable Color. A change of Color
 * invalidates the surface. OnPaintSurface then repaints, limiting the shape to WidthRequest and
 * HeightRequest when these are set and smaller than the surface.
 */
namespace callerio.biOnyx.Mobile.Controls
{
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundRectangle : SKCanvasView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(RoundRectangle), Color.Gray, propertyChanged: OnColorChanged);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(RoundRectangle));


        /// <summary>
        /// Called only for changes to ColorProperty. The cast holds because the property is
        /// registered on RoundRectangle.
        /// </summary>
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RoundRectangle)bindable).Refresh();
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public RoundRectangle()
        {
            this.InitializeComponent();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // This converts layout units to pixels. For example, a Width of 100 on a 300-pixel
            // surface gives a scale of 3.
            float scale = info.Width / float.Parse(Width.ToString());
            // -1 means no HeightRequest is set. For example, with HeightRequest 10 and scale 3 on
            // an 8-pixel-high surface, 8 is not above 10, so the full 8 pixels are used.
            float height = HeightRequest != -1 && info.Height > HeightRequest ? float.Parse(HeightRequest.ToString()) * scale : info.Height;
            float width = WidthRequest != -1 && info.Width > WidthRequest ? float.Parse(WidthRequest.ToString()) * scale : info.Width;

            // A corner radius of half the height makes both short ends semicircular.
            canvas.DrawRoundRect(0, 0, width, height, height / 2, height / 2, new SKPaint { Color = this.Color.ToSKColor() });
        }

        private void Refresh()
        {
            this.InvalidateSurface();
        }
    }
}
