// Stand-in for Mono.Android's Android.Content.Res (Resources, AssetManager, Configuration, ColorStateList): values read from the app's Resources/ and Assets/ folders.
using System;
using System.IO;
using Android.Graphics;
using Android.Stub;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();
        public static Resources System => App;

        public virtual string GetString(int id) =>
            ResourceValues.Get(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => string.Format(GetString(id), formatArgs);
        public virtual Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));
        public virtual Color GetColor(int id) => Color.ParseColor(GetString(id));
        public virtual Color GetColor(int id, Theme theme) => GetColor(id);
        public virtual DisplayMetrics DisplayMetrics { get { var m = new DisplayMetrics(); Android.Views.Display.Default.GetMetrics(m); return m; } }
        public virtual Configuration Configuration => new Configuration();
        /// <summary>
        /// A lookup in the android package always gives 0 here, where Android resolves the
        /// framework's own resources.
        /// </summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? 0 : ResourceNames.Lookup(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name) ?? 0;
        /// <summary>
        /// Always 0 here, where Android converts the dimension resource to pixels and throws
        /// NotFoundException for an unknown ID.
        /// </summary>
        public virtual int GetDimensionPixelSize(int id) => 0;
        public virtual string GetResourceEntryName(int id) => ResourceNames.Name(id)?.name;

        public class Theme : Java.Lang.Object { }
        public class NotFoundException : Java.Lang.Exception { public NotFoundException(string message) : base(message) { } }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Assets");
        public Stream Open(string fileName) => File.OpenRead(ResourceValues.FindFile(Folder, fileName) ?? throw new Java.IO.FileNotFoundException(fileName));
        public Stream Open(string fileName, Access accessMode) => Open(fileName);
        public string[] List(string path)
        {
            var dir = Path.Combine(Folder, path ?? "");
            return Directory.Exists(dir) ? Array.ConvertAll(Directory.GetFileSystemEntries(dir), p => Path.GetFileName(p)) : new string[0];
        }
    }

    public enum Access { Unknown = 0, Random = 1, Streaming = 2, Buffer = 3 }

    public class Configuration : Java.Lang.Object
    {
        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    [Flags]
    public enum ScreenLayout { SizeMask = 15, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeUndefined = 0 }
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }
}
