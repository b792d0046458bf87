namespace DorlaFen.Droid
{
    /// <summary>
    /// The priority kept in the low 2 bits of Note.rotation.
    /// </summary>
    public enum DRADERIOPriority { Normal, Low, High };

    /// <summary>
    /// The same priorities as plain ints, compared with Note.rotation without a cast.
    /// </summary>
    public static class NoteRotation
    {
        public const int Normal = (int)DRADERIOPriority.Normal;
        public const int Low = (int)DRADERIOPriority.Low;
        public const int High = (int)DRADERIOPriority.High;
    }
}
