using System;
using System.Collections.Generic;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    // Due-date Sorter
    class TaskDueDateSorter : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            if (DataManager.sortOrder == DataManager.SortOrder.Ascending)
            {
                return x.expirationDate.Ticks.CompareTo(y.expirationDate.Ticks);
            }
            else
            {
                return y.expirationDate.Ticks.CompareTo(x.expirationDate.Ticks);
            }
        }
    }

    // Last Message Date Sorter
    class TaskLastMessageSorter : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            // The clock is read once, so both ages are taken from the same time.
            long nowTicks = DateTime.UtcNow.Ticks;
            if (DataManager.sortOrder == DataManager.SortOrder.Ascending)
            {

                // Subtracting from the same current time turns each timestamp into an age, so
                // comparing ages reverses the order of raw ticks.
                return (nowTicks - y.lastSentMessageTimeTicks).CompareTo(nowTicks - x.lastSentMessageTimeTicks);
            }
            else
            {
                return (nowTicks - x.lastSentMessageTimeTicks).CompareTo(nowTicks - y.lastSentMessageTimeTicks);
            }
        }
    }

    // Post-date sorter
    class TaskPostDateSorter : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            if (DataManager.sortOrder == DataManager.SortOrder.Ascending)
            {
                return x.datePosted.Ticks.CompareTo(y.datePosted.Ticks);
            }
            else
            {
                return y.datePosted.Ticks.CompareTo(x.datePosted.Ticks);
            }
        }
    }

    // Priority sorter
    class TaskPrioritySorter : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            // The low two bits range from 0 to 3. Swapping 0 and 1 gives the ordering Low=0,
            // Medium=1, ..., High=3. For example, raw 1 maps to 0 and raw 0 maps to 1, while 2 and
            // 3 stay unchanged.
            int xConvert = x.rotation & 3; // only need first two bits for flag rotation state
            // Need to convert as data is not consistant with priority score (i.e. Red/High=3, Blue/Medium=1, Yello/Low=0
            if (xConvert == 1) { xConvert = 0; }
            else if (xConvert == 0) { xConvert = 1; }

            int yConvert = y.rotation & 3; // only need first two bits for flag rotation state
            // Need to convert as data is not consistant with priority score (i.e. Red/High=3, Blue/Medium=1, Yello/Low=0
            if (yConvert == 1) { yConvert = 0; }
            else if (yConvert == 0) { yConvert = 1; }

            if (DataManager.sortOrder == DataManager.SortOrder.Ascending)
            {
                return xConvert.CompareTo(yConvert);
            }
            else
            {
                return yConvert.CompareTo(xConvert);
            }
        }
    }

    // Author sorter
    class TaskAuthorSorter : IComparer<Note>
    {
        public int Compare(Note x, Note y)
        {
            if (DataManager.sortOrder == DataManager.SortOrder.Ascending)
            {
                // This is an ordinal-culture-aware string comparison of author names, so x and y
                // must both have a fromUserName.
                return x.fromUserName.CompareTo(y.fromUserName);
            }
            else
            {
                return y.fromUserName.CompareTo(x.fromUserName);
            }
        }
    }

    /// <summary>
    /// Tallies how many tasks in one category are in each status. Unknown enum values are not
    /// counted.
    /// </summary>
    public class CategoriesToViewDetails
    {
        public enum TaskStatus
        {
            Pending = 0,
            Doing = 1,
            Done = 2,
            Managing = 3,
        }

        public bool isVisible = true;

        public int pendingCount = 0;
        public int doingCount = 0;
        public int doneCount = 0;
        public int managingCount = 0;


        /// <summary>
        /// The object is created for the category's first task, so that task's status is counted
        /// immediately.
        /// </summary>
        public CategoriesToViewDetails(TaskStatus TaskStatus)

        {
            updateCategoryCount(TaskStatus);
        }

        /// <summary>
        /// Adds exactly one to the counter matching the status. Call it once per additional task.
        /// </summary>
        public void updateCategoryCount(TaskStatus TaskStatus)
        {
            if (TaskStatus == TaskStatus.Pending) { pendingCount += 1; }
            if (TaskStatus == TaskStatus.Doing) { doingCount += 1; }
            if (TaskStatus == TaskStatus.Done) { doneCount += 1; }
            if (TaskStatus == TaskStatus.Managing) { managingCount += 1; }
        }
    }
}
