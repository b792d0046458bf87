// Stand-in for Mono.Android's Java.IO (File, FileInputStream, FileDescriptor, exceptions) over System.IO.
using System;
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly char SeparatorChar = System.IO.Path.DirectorySeparatorChar;
        public static readonly string Separator = SeparatorChar.ToString();
        readonly string path;
        public File(string pathname) { path = pathname; }
        public File(string parent, string child) { path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) { path = System.IO.Path.Combine(parent.path, child); }
        public string Path => path;
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public string Name => System.IO.Path.GetFileName(path);
        public string Parent => System.IO.Path.GetDirectoryName(path);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);
        public bool IsDirectory => Directory.Exists(path);
        public bool IsFile => System.IO.File.Exists(path);
        public long Length() => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0;
        public bool Mkdirs() { if (Directory.Exists(path)) return false; Directory.CreateDirectory(path); return true; }
        /// <summary>
        /// Creates any missing parent directories too in this stub, unlike Java's mkdir, which
        /// returns false when the parent does not exist.
        /// </summary>
        public bool Mkdir() => Mkdirs();
        public bool Delete()
        {
            if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); return true; }
            // A non-empty directory makes Directory.Delete throw here, where Java's delete returns
            // false.
            if (Directory.Exists(path)) { Directory.Delete(path); return true; }
            return false;
        }
        public bool CreateNewFile() { if (System.IO.File.Exists(path)) return false; System.IO.File.Create(path).Dispose(); return true; }
        public File[] ListFiles() => Directory.Exists(path) ? Array.ConvertAll(Directory.GetFileSystemEntries(path), p => new File(p)) : null;
        public override string ToString() => path;
    }

    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }
        internal string Path { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(string name)
        {
            if (!System.IO.File.Exists(name)) throw new FileNotFoundException(name);
            FD = new FileDescriptor(name);
        }
        public FileInputStream(File file) : this(file.Path) { }
        public FileDescriptor FD { get; }
        public void Close() { }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }
}
