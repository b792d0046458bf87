// Stand-in for Mono.Android's Android.Transitions (Transition, Fade, Slide, AutoTransition): cosmetic, kept only as objects.
namespace Android.Transitions
{
    public class Transition : Java.Lang.Object
    {
        public long Duration { get; set; } = -1;
        public Transition SetDuration(long duration) { Duration = duration; return this; }
    }
    public class Visibility : Transition { }
    public class Fade : Visibility { public Fade() { } public Fade(int fadingMode) { } }
    public class Slide : Visibility { public Slide() { } }
    public class TransitionSet : Transition { }
    public class AutoTransition : TransitionSet { public AutoTransition() { } }
}
