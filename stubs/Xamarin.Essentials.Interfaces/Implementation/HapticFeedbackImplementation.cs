// Stands in for Xamarin.Essentials.Interfaces' HapticFeedbackImplementation (IHapticFeedback over the static HapticFeedback).
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class HapticFeedbackImplementation : IHapticFeedback
    {
        public void Perform(HapticFeedbackType type = HapticFeedbackType.Click) => HapticFeedback.Perform(type);
    }
}
