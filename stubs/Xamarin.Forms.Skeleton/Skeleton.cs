// Stands in for Xamarin.Forms.Skeleton's Skeleton attached properties (no renderer or animation
// ticker here: busy views take the skeleton colour or are hidden, and get their look back after).
using Xamarin.Forms;

namespace Xamarin.Forms.Skeleton
{
    /// <summary>The animation a busy skeleton view plays.</summary>
    public enum SkeletonAnimation
    {
        None,
        Fade,
    }

    /// <summary>
    /// Shows views as grey placeholders while their data loads: while <c>IsBusy</c> is true a node
    /// takes <c>BackgroundColor</c>, and a node with <c>Hide</c> is hidden (made transparent);
    /// when <c>IsBusy</c> turns false the view gets its own colour and opacity back.
    /// </summary>
    public static class Skeleton
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.CreateAttached(
            "IsBusy", typeof(bool), typeof(Skeleton), false, propertyChanged: OnIsBusyChanged);

        public static readonly BindableProperty HideProperty = BindableProperty.CreateAttached(
            "Hide", typeof(bool), typeof(Skeleton), false);

        public static readonly BindableProperty IsParentProperty = BindableProperty.CreateAttached(
            "IsParent", typeof(bool), typeof(Skeleton), false);

        /// <summary>
        /// Nothing in this stub reads Animation, so a busy view stays still whatever it is set to,
        /// whereas the library plays the chosen animation on busy views.
        /// </summary>
        public static readonly BindableProperty AnimationProperty = BindableProperty.CreateAttached(
            "Animation", typeof(SkeletonAnimation), typeof(Skeleton), SkeletonAnimation.None);

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached(
            "BackgroundColor", typeof(Color), typeof(Skeleton), Color.Default);

        private static readonly BindableProperty OriginalOpacityProperty = BindableProperty.CreateAttached(
            "OriginalOpacity", typeof(double?), typeof(Skeleton), null);

        private static readonly BindableProperty OriginalBackgroundColorProperty = BindableProperty.CreateAttached(
            "OriginalBackgroundColor", typeof(Color?), typeof(Skeleton), null);

        public static bool GetIsBusy(BindableObject b) => (bool)b.GetValue(IsBusyProperty);

        public static void SetIsBusy(BindableObject b, bool value) => b.SetValue(IsBusyProperty, value);

        public static bool GetHide(BindableObject b) => (bool)b.GetValue(HideProperty);

        public static void SetHide(BindableObject b, bool value) => b.SetValue(HideProperty, value);

        public static bool GetIsParent(BindableObject b) => (bool)b.GetValue(IsParentProperty);

        public static void SetIsParent(BindableObject b, bool value) => b.SetValue(IsParentProperty, value);

        public static SkeletonAnimation GetAnimation(BindableObject b) => (SkeletonAnimation)b.GetValue(AnimationProperty);

        public static void SetAnimation(BindableObject b, SkeletonAnimation value) => b.SetValue(AnimationProperty, value);

        public static Color GetBackgroundColor(BindableObject b) => (Color)b.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject b, Color value) => b.SetValue(BackgroundColorProperty, value);

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is VisualElement view))
            {
                return;
            }

            if ((bool)newValue)
            {
                if (GetHide(view))
                {
                    view.SetValue(OriginalOpacityProperty, view.Opacity);
                    view.Opacity = 0;
                }
                else if (!GetIsParent(view) && GetBackgroundColor(view) != Color.Default)
                {
                    view.SetValue(OriginalBackgroundColorProperty, view.BackgroundColor);
                    view.BackgroundColor = GetBackgroundColor(view);
                }
            }
            else
            {
                if (view.GetValue(OriginalOpacityProperty) is double opacity)
                {
                    view.Opacity = opacity;
                    view.ClearValue(OriginalOpacityProperty);
                }

                if (view.GetValue(OriginalBackgroundColorProperty) is Color color)
                {
                    view.BackgroundColor = color;
                    view.ClearValue(OriginalBackgroundColorProperty);
                }
            }
        }
    }
}
