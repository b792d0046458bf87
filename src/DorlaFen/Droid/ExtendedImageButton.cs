/*
 * Draws the usual image button, then paints a solid bar over the bottom quarter of its canvas on
 * every draw; the constructors only pass through to ImageButton.
 */
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics;

namespace DorlaFen.Droid
{
    class ExtendedImageButton : ImageButton
    {
        public ExtendedImageButton(Context context) : base(context)
        {
        }

        public ExtendedImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ExtendedImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The base image is drawn first so the bar lands on top; for a 200-pixel-high canvas
            // the bar spans 150 to 200.
            base.OnDraw(canvas);
            var paint = new Paint();
            // The literal exceeds int range, so it needs an unchecked cast.
            paint.Color = new Color(unchecked((int)0xFF0F88BE));
            paint.StrokeWidth = 1;
            // Draw here        
            canvas.DrawRect(0, canvas.Height - (float)(canvas.Height * 0.25), canvas.Width, canvas.Height, paint);
        }
    }

}
