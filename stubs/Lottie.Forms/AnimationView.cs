// Stands in for Lottie.Forms' AnimationView (no renderer here: it keeps the animation and its
// settings, and counts as playing while visible).
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>Where <see cref="AnimationView.Animation"/> is loaded from.</summary>
    public enum AnimationSource
    {
        AssetOrBundle,
        Url,
        EmbeddedResource,
        Json,
        Stream,
    }

    /// <summary>What the animation does when it reaches its end.</summary>
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    /// <summary>Plays a Lottie animation.</summary>
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(object), typeof(AnimationView), null);

        public static readonly BindableProperty AnimationSourceProperty = BindableProperty.Create(
            nameof(AnimationSource), typeof(AnimationSource), typeof(AnimationView), AnimationSource.AssetOrBundle);

        public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(
            nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(
            nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);

        public object Animation
        {
            get => this.GetValue(AnimationProperty);
            set => this.SetValue(AnimationProperty, value);
        }

        public AnimationSource AnimationSource
        {
            get => (AnimationSource)this.GetValue(AnimationSourceProperty);
            set => this.SetValue(AnimationSourceProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)this.GetValue(RepeatModeProperty);
            set => this.SetValue(RepeatModeProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)this.GetValue(AutoPlayProperty);
            set => this.SetValue(AutoPlayProperty, value);
        }

        /// <summary>Gets whether the animation plays: it plays on its own while it has an animation and is visible.</summary>
        public bool IsAnimating => this.AutoPlay && this.Animation != null && this.IsVisible;
    }
}
