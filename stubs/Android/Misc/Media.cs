// Stand-in for Mono.Android's Android.Media (MediaPlayer, MediaRecorder, ExifInterface, AudioManager): devices as plain state machines over files.
using System;
using System.IO;
using System.Threading;
using Android.Stub;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string source;
        bool prepared;
        public MediaPlayer() { }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Fixed at 1000 ms once prepared, whatever the file holds, while the real player reports
        /// the media's length.
        /// </summary>
        public int Duration => prepared ? 1000 : 0;
        public int CurrentPosition { get; private set; }
        public bool Looping { get; set; }
        public event EventHandler Completion;
        public event EventHandler Prepared;
        /// <summary>
        /// Never raised in this stub, so failures come only as exceptions from Prepare and Start.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        public void SetDataSource(string path) => source = path;
        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri) => source = uri.Path;
        // Throws on a source that is not a readable file or URL, as the real Prepare does.
        public void Prepare()
        {
            if (source == null) throw new Java.Lang.IllegalStateException("no data source");
            // Any source starting with "http" passes without being fetched, unlike the real
            // player, which loads it.
            if (!source.StartsWith("http") && !File.Exists(source)) throw new Java.IO.IOException("Prepare failed.: status=0x1");
            prepared = true;
        }
        public void PrepareAsync() { Prepare(); Host.Post(() => Prepared?.Invoke(this, EventArgs.Empty)); }
        // Plays to its end at once: Completion is raised on the UI thread.
        public void Start()
        {
            if (!prepared) throw new Java.Lang.IllegalStateException("start called in state 1");
            IsPlaying = true;
            // With Looping set, playback just stops without Completion, where the real player
            // restarts and keeps playing.
            Host.Post(() => { if (!IsPlaying) return; IsPlaying = false; CurrentPosition = Duration; if (!Looping) Completion?.Invoke(this, EventArgs.Empty); });
        }
        public void Pause() => IsPlaying = false;
        public void Stop() { IsPlaying = false; prepared = false; }
        public void Reset() { IsPlaying = false; prepared = false; source = null; }
        public void Release() { IsPlaying = false; prepared = false; }
        public void SeekTo(int msec) => CurrentPosition = msec;
        public void SetVolume(float left, float right) { }

        public class ErrorEventArgs : EventArgs { public bool Handled { get; set; } }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        string output;
        bool recording;
        public void SetAudioSource(AudioSource audioSource) { }
        public void SetVideoSource(VideoSource videoSource) { }
        public void SetOutputFormat(OutputFormat outputFormat) { }
        public void SetAudioEncoder(AudioEncoder audioEncoder) { }
        public void SetOutputFile(string path) => output = path;
        /// <summary>
        /// Ignored, so a recording never stops on its own, unlike the real recorder at the limit.
        /// </summary>
        public void SetMaxDuration(int maxDurationMs) { }
        public void Prepare() { if (output == null) throw new Java.Lang.IllegalStateException("no output file"); }
        // A recording is a file written at the path given.
        public void Start()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
            File.WriteAllBytes(output, new byte[] { 0x23, 0x21, 0x41, 0x4D, 0x52, 0x0A });
            recording = true;
        }
        public void Stop()
        {
            if (!recording) throw new Java.Lang.RuntimeException("stop failed.");
            recording = false;
            File.AppendAllText(output, new string('\0', 32));
        }
        public void Reset() { recording = false; output = null; }
        public void Release() { recording = false; }
        public int MaxAmplitude => recording ? 12000 : 0;
    }

    public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }
    public enum VideoSource { Default = 0, Camera = 1 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2, AmrNb = 3, AacAdts = 6 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, AmrWb = 2, Aac = 3 }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string filename) { if (!File.Exists(filename)) throw new Java.IO.IOException(filename); }
        // The stand-in camera writes no EXIF block: orientation normal, no thumbnail.
        public string GetAttribute(string tag) => tag == TagOrientation ? "1" : null;
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation ? 1 : defaultValue;
        public bool HasThumbnail => false;
        public byte[] GetThumbnail() => null;
    }
}

namespace Android.Media
{
    public class ThumbnailUtils : Java.Lang.Object
    {
        // A frame of the video: a MiniKind (512x384) or MicroKind (96x96) bitmap of the file; null when the file is missing.
        public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) =>
            filePath == null || !File.Exists(filePath) ? null
            : kind == Android.Provider.ThumbnailKind.MicroKind ? new Android.Graphics.Bitmap(96, 96, filePath) : new Android.Graphics.Bitmap(512, 384, filePath);
    }
}

namespace Android.Stub
{
    public static class StandInFiles
    {
        // The picture the stand-in camera takes: a 1x1 JPEG.
        public static byte[] SampleJpeg => Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");
    }
}
