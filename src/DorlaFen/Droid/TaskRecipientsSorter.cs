using System;
using System.Collections.Generic;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Orders recipients by display name, then email, ignoring case; a missing name sorts first.
    /// </summary>
    class TaskRecipientsSorter : IComparer<TaskRecipientDetails>
    {
        public int Compare(TaskRecipientDetails x, TaskRecipientDetails y)
        {
            int result = string.Compare(x.displayName, y.displayName, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : string.Compare(x.email, y.email, StringComparison.OrdinalIgnoreCase);
        }
    }
}
