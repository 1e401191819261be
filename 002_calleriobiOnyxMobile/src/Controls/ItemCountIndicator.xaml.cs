/*
 * Draws a row of rounded bars on a Skia canvas, one bar per item. The bar at SelectedIndex uses
 * the selected colour and every other bar uses the plain colour. Setting ItemCount or
 * SelectedIndex through their bindable properties invalidates the surface, and SkiaSharp then
 * calls OnPaintSurface to redraw all the bars. Both colours are read from application resources
 * once, in the constructor.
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
    public partial class ItemCountIndicator : SKCanvasView
    {
        /// <summary>
        /// Gap in layout units taken off each bar's slot, which leaves space between neighbouring
        /// bars.
        /// </summary>
        private const int IndicatorMargin = 9;
        /// <summary>
        /// Bar thickness in layout units. Half of it is used as the corner radius, so the bar ends
        /// are fully rounded.
        /// </summary>
        private const int IndicatorHeight = 8;

        /// <summary>
        /// Any value outside 0 to ItemCount-1 simply leaves every bar in the plain colour.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int),
              typeof(ItemCountIndicator), propertyChanged: OnSelectedIndexPropertyChanged);

        public static readonly BindableProperty ItemCountProperty = BindableProperty.Create(nameof(ItemCount), typeof(int),
            typeof(ItemCountIndicator), defaultValue: 0, propertyChanged: OnItemCountPropertyChanged);

        public int ItemCount
        {
            get => (int)GetValue(ItemCountProperty);
            set => SetValue(ItemCountProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Colour of the bar at SelectedIndex.
        /// </summary>
        public Color SelectedIndicatorColor { get; set; }

        /// <summary>
        /// Colour of every other bar.
        /// </summary>
        public Color IndicatorColor { get; set; }

        public ItemCountIndicator()
        {
            this.InitializeComponent();
            // A missing key leaves the colour unchanged. A resource that is not a Color makes the
            // cast throw.
            if (Application.Current.Resources.TryGetValue("AccentColor", out var accentColor))
            {
                this.SelectedIndicatorColor = (Color)accentColor;
            }

            if (Application.Current.Resources.TryGetValue("IndicatorColor", out var indicatorColor))
            {
                this.IndicatorColor = (Color)indicatorColor;
            }
        }

        private void Refresh()
        {
            if (this is not null)
            {
                this.InvalidateSurface();
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;
            // Width is in layout units and info.Width is in pixels, so scale converts layout units
            // to pixels.
            float surfaceWidth = float.Parse(Width.ToString());
            float scale = info.Width / surfaceWidth;
            // With Width 300, ItemCount 3 and a 900-pixel surface, scale is 3 and each slot is 100
            // units. Bars are 91 units wide at x 0, 100 and 200, which becomes 273 pixels at 0,
            // 300 and 600.
            float pointSpacing = surfaceWidth / this.ItemCount;
            int cornerRadius = IndicatorHeight / 2;
            SKColor fillColor;

            // With ItemCount 0 the loop body never runs, so nothing is drawn.
            for (int i = 0; i < this.ItemCount; i++)
            {
                fillColor = this.SelectedIndex == i ? this.SelectedIndicatorColor.ToSKColor() : this.IndicatorColor.ToSKColor();
                // Each bar starts 4 units below the top edge, and every measure is multiplied by
                // scale to give pixels.
                canvas.DrawRoundRect(i * pointSpacing * scale, 4 * scale, (pointSpacing - IndicatorMargin) * scale, IndicatorHeight * scale, cornerRadius * scale, cornerRadius * scale, new SKPaint { Color = fillColor });
            }
        }

        private static void OnSelectedIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ItemCountIndicator view)
            {
                view.Refresh();
            }
        }

        private static void OnItemCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ItemCountIndicator view)
            {
                view.Refresh();
            }
        }
    }
}
