// Stands in for PanCardView's CoverFlowView.
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>A carousel whose neighbouring cards peek in from the sides.</summary>
    public class CoverFlowView : CarouselView
    {
        public static readonly BindableProperty PositionShiftPercentageProperty = BindableProperty.Create(
            nameof(PositionShiftPercentage), typeof(double), typeof(CoverFlowView), 0d);

        /// <summary>Gets or sets how far (a fraction of the width) the neighbouring cards show.</summary>
        public double PositionShiftPercentage
        {
            get => (double)this.GetValue(PositionShiftPercentageProperty);
            set => this.SetValue(PositionShiftPercentageProperty, value);
        }
    }
}
