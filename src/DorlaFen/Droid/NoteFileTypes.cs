namespace DorlaFen.Droid
{
    /// <summary>
    /// Compared with Note.footNoteFileType, so the values follow FFNHRLayer.FootNoteFileType.
    /// </summary>
    public enum NoteFileTypes { text, image, video = 3 };
}
