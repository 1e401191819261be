// Stands in for PanCardView's CarouselView.
namespace PanCardView
{
    /// <summary>Cards side by side, one shown at a time.</summary>
    public class CarouselView : CardsView
    {
    }
}
