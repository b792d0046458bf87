namespace DorlaFen.Droid
{
    /// <summary>
    /// Request codes of the conversation screen's camera and gallery picks; the gallery values are those of
    /// ActivityEventIDs.gallaryNote / gallaryVideoNote.
    /// </summary>
    public enum notedetailRequest { CAMERA_PICTURE = (int)ActivityEventIDs.pictureNote, CAMERA_VIDEO = (int)ActivityEventIDs.videoNote, GALLERY_PICTURE = (int)ActivityEventIDs.gallaryNote, GALLERY_VIDEO = (int)ActivityEventIDs.gallaryVideoNote };
}
