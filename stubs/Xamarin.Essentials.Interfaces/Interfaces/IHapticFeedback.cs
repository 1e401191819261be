// Stands in for Xamarin.Essentials.Interfaces' IHapticFeedback (the haptic feedback behind an interface).
namespace Xamarin.Essentials.Interfaces
{
    public interface IHapticFeedback
    {
        void Perform(HapticFeedbackType type = HapticFeedbackType.Click);
    }
}
