// Stands in for Xamarin.Essentials' HapticFeedback: this machine has nothing to give haptic
// feedback with, so it is given to no one.
namespace Xamarin.Essentials
{
    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
        }
    }
}
