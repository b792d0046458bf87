// Stand-in for Mono.Android Android.Views.Animations: view animations that run to their end at once.
using System;

namespace Android.Views.Animations
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public int RepeatCount { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        public bool HasEnded { get; private set; }
        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        // Runs on the view at once: start, then end.
        internal void RunOn(View view)
        {
            HasEnded = false;
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            Apply(view);
            HasEnded = true;
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }
        internal virtual void Apply(View view) { }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { FromAlpha = fromAlpha; ToAlpha = toAlpha; }
        public float FromAlpha { get; }
        public float ToAlpha { get; }
        // A view animation leaves the view's own alpha as it was unless FillAfter is set.
        internal override void Apply(View view)
        {
            if (!FillAfter) return;
            // With Reverse and an odd number of runs it ends where it started.
            bool back = RepeatMode == RepeatMode.Reverse && RepeatCount % 2 == 1;
            // Writes the end value into the view's Alpha property, unlike Android, whose view
            // animations only change drawing and leave Alpha as it was, even with FillAfter.
            view.Alpha = back ? FromAlpha : ToAlpha;
        }
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        readonly float factor;
        public DecelerateInterpolator() : this(1f) { }
        public DecelerateInterpolator(float factor) { this.factor = factor; }
        public float GetInterpolation(float input) => factor == 1f ? 1f - (1f - input) * (1f - input) : (float)(1.0 - Math.Pow(1.0 - input, 2 * factor));
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }
}
