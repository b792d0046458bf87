/*
 * Declares a callback type taking a list of footnote primary-key strings.
 */
using System;
using System.Collections.Generic;

namespace FFNHRLayer
{
    public delegate void NoteReadyEventHandler(List<String> footNotePrimaryKey);
}
