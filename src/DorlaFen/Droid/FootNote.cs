namespace DorlaFen.Droid
{
    /// <summary>
    /// File types as case labels for Note.footNoteFileType (a long); same order as FFNHRLayer.FootNoteFileType.
    /// </summary>
    public static class FootNote
    {
        public const long FileTypeText = 0;
        public const long FileTypeImage = 1;
        public const long FileTypeAudio = 2;
        public const long FileTypeVideo = 3;
    }
}
