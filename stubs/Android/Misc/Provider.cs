// Stand-in for Mono.Android's Android.Provider (MediaStore, Settings.Secure, ThumbnailKind).
namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
        public const string ExtraVideoQuality = "android.intent.extra.videoQuality";
        public const string ExtraDurationLimit = "android.intent.extra.durationLimit";
    }

    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }
}
