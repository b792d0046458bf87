// Stand-in for Mono.Android Android.Graphics.Color: an ARGB colour value with Android's parsing.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        uint argb;
        public Color(int argb) { this.argb = unchecked((uint)argb); }
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { argb = (uint)(a << 24 | r << 16 | g << 8 | b); }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = (uint)((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff)); }

        public byte A { get => (byte)(argb >> 24); set => argb = (argb & 0x00ffffff) | ((uint)value << 24); }
        public byte R { get => (byte)(argb >> 16); set => argb = (argb & 0xff00ffff) | ((uint)value << 16); }
        public byte G { get => (byte)(argb >> 8); set => argb = (argb & 0xffff00ff) | ((uint)value << 8); }
        public byte B { get => (byte)argb; set => argb = (argb & 0xffffff00) | value; }
        public int ToArgb() => unchecked((int)argb);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
        public static int GetRedComponent(int color) => (color >> 16) & 0xff;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
        public static int GetBlueComponent(int color) => color & 0xff;

        // As android.graphics.Color.parseColor: #RRGGBB, #AARRGGBB or a colour name; anything else throws.
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return new Color(unchecked((int)(colorString.Length == 7 ? v | 0xff000000 : v)));
            switch (colorString?.ToLowerInvariant())
            {
                case "black": return Black; case "white": return White; case "red": return Red; case "green": return Green;
                case "blue": return Blue; case "yellow": return Yellow; case "cyan": return Cyan; case "magenta": return Magenta;
                case "gray": case "grey": return Gray; case "darkgray": case "darkgrey": return DarkGray;
                case "lightgray": case "lightgrey": return LightGray; case "transparent": return Transparent;
            }
            // Names Android also accepts, such as "aqua", "navy" or "silver", throw here.
            throw new ArgumentException("Unknown color: " + colorString);
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff00ff00));
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
        public static Color Yellow => new Color(unchecked((int)0xffffff00));
        public static Color Cyan => new Color(unchecked((int)0xff00ffff));
        public static Color Magenta => new Color(unchecked((int)0xffff00ff));
        public static Color Gray => new Color(unchecked((int)0xff888888));
        public static Color DarkGray => new Color(unchecked((int)0xff444444));
        public static Color LightGray => new Color(unchecked((int)0xffcccccc));

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => (int)argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public static implicit operator int(Color c) => c.ToArgb();
        public override string ToString() => "#" + argb.ToString("x8");
    }
}
