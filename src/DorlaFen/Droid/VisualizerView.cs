/*
 * Draws a waveform from byte arrays passed to updateVisualizer. Each call stores the array and
 * invalidates the view, and OnDraw maps each byte to a height and joins neighbouring samples with
 * line segments in one cyan paint. The point buffer is kept between draws while the sample count
 * stays the same.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFNHRLayer;
using System;

namespace DorlaFen.Droid
{
     public class VisualizerView : View
    {
        byte[] mBytes;
        float[] mPoints;
        Rect mRect = new Rect();

        Paint mForePaint = new Paint();

        public VisualizerView(Context context) : base(context) {
            init();
        }

        void init()
        {
            mBytes = null;
            mPoints = null;
            mForePaint.StrokeWidth = 2.5f;
            mForePaint.AntiAlias = true;
            mForePaint.Color = Color.Rgb(35, 218, 250);
        }


        public void updateVisualizer(byte[] bytes)
        {
            mBytes = bytes;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // There is nothing to draw without data or with fewer than two samples, because a
            // segment needs two points.
            if (mBytes == null) {

                return;
            }
            if (mBytes.Length < 2)
            {

                return;
            }
            // DrawLines takes four floats (x0, y0, x1, y1) per segment, one segment from each sample
            // to the next. The buffer is reallocated whenever the length changes, so no points of a
            // longer earlier array are drawn.
            if (mPoints == null || mPoints.Length != (mBytes.Length - 1) * 4)
            {

                mPoints = null;
                mPoints = new float[(mBytes.Length - 1) * 4];
            }

            mRect.Set(0, 0, Width, Height);
            for (int i = 0; i < mBytes.Length - 1; i++)
            {

                // x spacing is width divided by sample count. For example, width 300 and 100 bytes
                // give x = 3i, so the last segment ends at 297, just short of the right edge.
                mPoints[i * 4] = Convert.ToInt32((Convert.ToDouble(mRect.Width()) / Convert.ToDouble(mBytes.Length) * i));
                // A C# byte is 0 to 255 and y counts down from the bottom. For example, height 512
                // and byte 128 give 512 − 256 = 256; byte 0 sits on the bottom edge.
                mPoints[i * 4 + 1] = mRect.Height() - Convert.ToInt32((Convert.ToDouble(Convert.ToInt32(mBytes[i])) * (Convert.ToDouble(mRect.Height()) / 256)));
                mPoints[i * 4 + 2] = Convert.ToInt32((Convert.ToDouble(mRect.Width()) / Convert.ToDouble(mBytes.Length) * (i + 1)));
                mPoints[i * 4 + 3] = mRect.Height() - Convert.ToInt32((Convert.ToDouble(Convert.ToInt32(mBytes[i + 1])) * (Convert.ToDouble(mRect.Height()) / 256)));
            }
            canvas.DrawLines(mPoints, mForePaint);
        }

        /// <summary>
        /// Disposes the Rect and Paint Java-backed objects and drops the arrays; the null checks
        /// let repeated Dispose calls pass through.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (mBytes != null)
            {
                mBytes = null;
            }
            if (mPoints != null)
            {
                mPoints = null;
            }
            if (mRect != null)
            {
                mRect.Dispose();
                mRect = null;
            }
            if (mForePaint != null)
            {
                mForePaint.Dispose();
                mForePaint = null;
            }
           
        }

    }
}
