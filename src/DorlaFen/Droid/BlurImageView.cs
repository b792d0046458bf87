using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace DorlaFen.Droid
{
    static class BlurImageView
    {
        /// <summary>
        /// Shows the bitmap blurred: it is shrunk by the radius and stretched back with filtering,
        /// so each pixel becomes an average of about radius x radius source pixels.
        /// </summary>
        public static void DisplayBlurredImage(int radius, ImageView imageView, Context context, Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            Bitmap small = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, width / Math.Max(1, radius)), Math.Max(1, height / Math.Max(1, radius)), true);
            imageView.SetImageBitmap(Bitmap.CreateScaledBitmap(small, width, height, true));
        }
    }
}
