// Stands in for Xamarin.Essentials' Vibration: this machine has no vibration motor, so nothing
// vibrates.
namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate()
        {
        }

        public static void Vibrate(double duration)
        {
        }

        public static void Cancel()
        {
        }
    }
}
