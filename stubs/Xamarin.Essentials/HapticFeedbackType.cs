// Stands in for Xamarin.Essentials' HapticFeedbackType (the kind of feedback).
namespace Xamarin.Essentials
{
    public enum HapticFeedbackType
    {
        Click = 0,
        LongPress = 1
    }
}
