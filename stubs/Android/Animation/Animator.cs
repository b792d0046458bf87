// Stand-in for Mono.Android Android.Animation: animators whose frames and end run on the UI thread after their delay and duration.
using System;
using System.Reflection;
using System.Threading;

namespace Android.Animation
{
    public interface ITimeInterpolator { float GetInterpolation(float input); }
    public interface ITypeEvaluator { Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue); }

    public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }

    public abstract class Animator : Java.Lang.Object
    {
        public virtual long StartDelay { get; set; }
        public virtual long Duration { get; set; } = 300;
        public bool IsRunning { get; protected set; }
        public bool IsStarted { get; protected set; }
        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;
        public event EventHandler AnimationCancel;
        public event EventHandler AnimationRepeat;
        bool cancelled;

        public virtual void SetInterpolator(ITimeInterpolator value) => Interpolator = value;
        public ITimeInterpolator Interpolator { get; private set; }

        // Start: the animation starts now; its frames and end run on the UI thread once its delay and duration have passed.
        public virtual void Start()
        {
            cancelled = false;
            IsStarted = true;
            AnimationStart?.Invoke(this, EventArgs.Empty);
            var ctx = SynchronizationContext.Current;
            var ms = (int)(StartDelay + Duration);
            // Without a SynchronizationContext, the frames and AnimationEnd run at once inside
            // Start, ignoring StartDelay and Duration. Android plays them over the delay and
            // duration.
            if (ctx != null) Android.Stub.Host.Background(() => { Thread.Sleep(ms); ctx.Post(_ => RunToEnd(), null); }); else RunToEnd();
        }
        void RunToEnd()
        {
            if (cancelled || !IsStarted) return;
            IsRunning = true;
            RunFrames();
            IsRunning = false;
            IsStarted = false;
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
        internal virtual void RunFrames() { }

        public virtual void Cancel()
        {
            if (!IsStarted) return;
            cancelled = true;
            IsStarted = false;
            AnimationCancel?.Invoke(this, EventArgs.Empty);
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
        public virtual void End()
        {
            if (!IsStarted) return;
            cancelled = true;
            IsStarted = false;
            RunFrames();
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ValueAnimator : Animator
    {
        protected int[] values = new int[0];
        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };
        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
        public ITypeEvaluator Evaluator { get; private set; }
        /// <summary>
        /// The evaluator is kept but never used, so only the first and last values are set, with
        /// nothing in between. Android passes every frame's fraction through the evaluator.
        /// </summary>
        public void SetEvaluator(ITypeEvaluator value) => Evaluator = value;
        public void SetIntValues(params int[] values) => this.values = values;
        public Java.Lang.Object AnimatedValue { get; private set; }
        public float AnimatedFraction { get; private set; }
        public event EventHandler<AnimatorUpdateEventArgs> Update;

        // Two frames: the first value, then the last (the reverse mode with an odd repeat count ends on the first).
        internal override void RunFrames()
        {
            if (values.Length == 0) return;
            Frame(0f, values[0]);
            // No repetition happens and AnimationRepeat is never raised. Android plays RepeatCount
            // extra cycles and raises a repeat event for each one.
            bool back = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount % 2 == 1;
            Frame(back ? 0f : 1f, back ? values[0] : values[values.Length - 1]);
        }
        void Frame(float fraction, int value)
        {
            AnimatedFraction = fraction;
            AnimatedValue = new Java.Lang.Integer(value);
            OnFrame(value);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }
        internal virtual void OnFrame(int value) { }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }
    }

    public sealed class ObjectAnimator : ValueAnimator
    {
        public Java.Lang.Object Target { get; set; }
        public string PropertyName { get; set; }
        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
            => new ObjectAnimator { Target = target, PropertyName = propertyName, values = values };
        public new ObjectAnimator SetDuration(long duration) { Duration = duration; return this; }

        // Sets the property as Android does, through its setter (textColor -> SetTextColor).
        internal override void OnFrame(int value)
        {
            if (Target == null || string.IsNullOrEmpty(PropertyName)) return;
            var setter = "Set" + char.ToUpperInvariant(PropertyName[0]) + PropertyName.Substring(1);
            foreach (var m in Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != setter || m.GetParameters().Length != 1) continue;
                var p = m.GetParameters()[0].ParameterType;
                if (p == typeof(int)) { m.Invoke(Target, new object[] { value }); return; }
                if (p == typeof(Android.Graphics.Color)) { m.Invoke(Target, new object[] { new Android.Graphics.Color(value) }); return; }
            }
            var prop = Target.GetType().GetProperty(char.ToUpperInvariant(PropertyName[0]) + PropertyName.Substring(1));
            if (prop != null && prop.CanWrite && prop.PropertyType == typeof(int)) prop.SetValue(Target, value);
        }
    }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue)
        {
            int s = (int)startValue, e = (int)endValue;
            int Ch(int shift) { int a = (s >> shift) & 0xff, b = (e >> shift) & 0xff; return (int)(a + (b - a) * fraction) & 0xff; }
            return new Java.Lang.Integer((Ch(24) << 24) | (Ch(16) << 16) | (Ch(8) << 8) | Ch(0));
        }
    }
}
