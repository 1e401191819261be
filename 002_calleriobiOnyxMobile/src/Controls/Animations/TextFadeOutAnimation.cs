/*
 * Builds eased animations across an alpha range and manages one color animation per page under a
 * fixed key. Aborting clears any running animation before an optional replacement is committed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Animations
{
    public static class TextFadeOutAnimation
    {
        private const string ColorAnimationKey = "ColorAnimation";

        public static Animation CreateAnimation(double alphaStart, double alphaEnd, Action<double> callBack)
        {
            // With equal endpoints there is nothing to interpolate, so an empty animation is
            // returned.
            if (alphaStart == alphaEnd) return new Animation();

            return new Animation(callBack, alphaStart, alphaEnd, Easing.CubicInOut);
        }

        public static void AbortAnimation(ContentPage page, Xamarin.Forms.Animation animationToCommit = null)
        {
            page.AbortAnimation(ColorAnimationKey);

            animationToCommit?.Commit(page, ColorAnimationKey);
        }
    }
}
