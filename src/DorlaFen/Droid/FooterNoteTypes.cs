using FFNHRLayer;

namespace DorlaFen.Droid
{
    public enum FooterNoteTypes { FooterNoteTypeOriginal = (int)FootNoteType.Original };

    /// <summary>
    /// A public note is one its author also takes part in (the participating sender).
    /// </summary>
    public enum FooterSubTypes { FooterSubTypePublic = (int)FootNoteSubType.participatingSender };
}
