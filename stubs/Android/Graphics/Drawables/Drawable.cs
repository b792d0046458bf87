// Stand-in for Mono.Android Android.Graphics.Drawables and .Drawables.Shapes: drawables that remember what they show.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        // The drawable or mipmap resource this was made from, if any (stand-in only).
        public int ResourceId { get; internal set; }
        public int Alpha { get; set; } = 255;
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public Rect Bounds { get; } = new Rect();
        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public override string ToString() => ResourceId != 0 ? Android.Stub.ResourceNames.Describe(ResourceId) : GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => "color " + Color;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
        public override string ToString() => "bitmap " + (Bitmap == null ? "" : Bitmap.Width + "x" + Bitmap.Height + (Bitmap.SourcePath != null ? " " + System.IO.Path.GetFileName(Bitmap.SourcePath) : ""));
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers) { Layers = layers; }
        internal Drawable[] Layers { get; }
        public int NumberOfLayers => Layers.Length;
        public Drawable GetDrawable(int index) => Layers[index];
    }

    // Shows its first layer until StartTransition, then its second (the fade runs to its end at once).
    public class TransitionDrawable : LayerDrawable
    {
        public TransitionDrawable(Drawable[] layers) : base(layers) { }
        public bool CrossFadeEnabled { get; set; }
        public int CurrentLayer { get; private set; }
        public void StartTransition(int durationMillis) => CurrentLayer = 1;
        public void ReverseTransition(int duration) => CurrentLayer = 1 - CurrentLayer;
        public void ResetTransition() => CurrentLayer = 0;
        public override string ToString() => "transition " + Layers[CurrentLayer];
    }

    public class ShapeDrawable : Drawable
    {
        int width = -1, height = -1;
        public ShapeDrawable() { }
        public ShapeDrawable(Shapes.Shape s) { Shape = s; }
        public Shapes.Shape Shape { get; set; }
        public Paint Paint { get; } = new Paint();
        public void SetIntrinsicWidth(int width) => this.width = width;
        public void SetIntrinsicHeight(int height) => this.height = height;
        public override int IntrinsicWidth => width;
        public override int IntrinsicHeight => height;
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object { }
    public class RectShape : Shape { }
    public class OvalShape : RectShape { }
}

namespace Android.Graphics
{
    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            readonly string name;
            Mode(string name) { this.name = name; }
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");
            public static readonly Mode SrcIn = new Mode("SRC_IN");
            public static readonly Mode Multiply = new Mode("MULTIPLY");
            public override string ToString() => name;
        }
    }
}
