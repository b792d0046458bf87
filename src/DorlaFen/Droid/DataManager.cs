/*
 * Holds the app's four task lists in static memory: pending, in-progress, completed and the
 * current user's own managed notes. It fills them from the note store and sorts them with a
 * comparer chosen from preferences. It also holds a shared category-visibility table and the
 * conversation list kept on TaskConversationParcel. Loaders fetch note details, keep original-type
 * notes filtered by accept status, direction, author and category visibility, sort, then post tab
 * counts to the UI thread and ask the pager adapter to redraw. Each list has its own lock object;
 * bulk loaders hold their locks for the whole rebuild, while count, lookup and delete methods use
 * Monitor.TryEnter with a timeout and fall back to 0, null or no change. The static constructor
 * runs the first full load, so the first access to any member triggers it.
 */
using FFNHRLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Every member is static, so all callers share one copy of the lists, the category table and
    /// the sort settings.
    /// </summary>
    class DataManager
    {
        /// <summary>
        /// The preference value is cast to this enum, so member order fixes the mapping: DueDate is
        /// 0, PostDate 1, Priority 2, Author 3 and LastMessageReceived 4. A stored 4 therefore
        /// selects the last-message sorter. Reordering the members would change which sort a saved
        /// preference picks.
        /// </summary>
        public enum SortBy
        {
            DueDate,
            PostDate,
            Priority,
            Author,
            LastMessageReceived
        };

        /// <summary>
        /// Cast from a stored preference in the same way, so Ascending is 0 and Descending is 1.
        /// </summary>
        public enum SortOrder
        {
            Ascending,
            Descending
        };

        /// <summary>
        /// Each list is rebuilt by clearing it and re-adding notes. Adapters read items by
        /// position, so an index is only meaningful until the next reload or delete on that list.
        /// </summary>
        private static readonly List<Note> pending           = new List<Note>();
        private static readonly List<Note> mytasks           = new List<Note>();
        private static readonly List<Note> managing          = new List<Note>();
        private static readonly List<Note> mycompleted       = new List<Note>();

        /// <summary>
        /// One lock per list, so a reload of one tab does not block readers of another. Methods
        /// that lock several lists take them in the order pending, my tasks, managing, completed.
        /// Keeping that order in new code avoids two threads each holding a lock the other waits
        /// for.
        /// </summary>
        private static readonly object myTasksDataSynchLock             = new object();
        private static readonly object pendingDataSynchLock             = new object();
        private static readonly object managingDataSynchLock            = new object();
        private static readonly object myCompletedDataSynchLock         = new object();
        /// <summary>
        /// Guards TaskConversationParcel.noteDetailsList rather than any list declared here.
        /// </summary>
        private static readonly object conversationDataSynchLock        = new object();
        /// <summary>
        /// Milliseconds for Monitor.TryEnter in getters, lookups and deletes. A caller that cannot
        /// get the lock within 5 seconds gets 0, null or no change instead of blocking longer.
        /// </summary>
        private static readonly int tryEnterTimeout                     = 5000;
        /// <summary>
        /// Shorter 2-second wait, used by LoadMyPendingData and loadLatestConversationList. When
        /// the lock is busy longer than this, those reloads are skipped entirely and the old
        /// contents stay.
        /// </summary>
        private static readonly int tryEnterUITimeout                   = 2000;

        /// <summary>
        /// One shared comparer instance per sort key, reused by every sort call.
        /// </summary>
        private static TaskDueDateSorter taskDueDateSorter              = new TaskDueDateSorter();
        private static TaskPostDateSorter taskPostDateSorter            = new TaskPostDateSorter();
        private static TaskPrioritySorter taskPrioritySorter            = new TaskPrioritySorter();
        private static TaskAuthorSorter taskAuthorSorter                = new TaskAuthorSorter();
        private static TaskLastMessageSorter taskLastMessageSorter      = new TaskLastMessageSorter();
        /// <summary>
        /// Read once when the type initialises. A later change to the stored preference has no
        /// effect until this public field is assigned again. An int with no matching member makes
        /// every branch in the sort methods miss, so lists keep load order.
        /// </summary>
        public  static SortBy sortBy                                    = (SortBy)KeyValuePreferences.SortBy;
        /// <summary>
        /// Read from preferences in the same way as sortBy, at type initialisation.
        /// </summary>
        public  static SortOrder sortOrder                              = (SortOrder)KeyValuePreferences.SortOrder;

        /// <summary>
        /// Maps category name to its counts and visibility flag. getAllCategories replaces it with
        /// a new instance, and includeTask reads it during every load. It starts empty, so the
        /// first load in the static constructor includes every category.
        /// </summary>
        public static Dictionary<String, CategoriesToViewDetails> categoriesDictionary = new Dictionary<String, CategoriesToViewDetails>();

        /// <summary>
        /// Field initialisers run before this body. The sorters, sort settings and empty category
        /// table therefore already exist when LoadMyData uses them.
        /// </summary>
        static DataManager()
        {
            // The first load runs here without taking any list lock. LoadMyData only appends,
            // which is fine because the lists are still empty at this point.
            LoadMyData();
            // The ShortcutBadger library is called with the application context only after the
            // initial load has finished or failed.
            Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(Application.Context);
        }

        /// <summary>
        /// Returns 0 both for an empty list and when the pending lock is not free within 5 seconds,
        /// so callers cannot tell the two apart.
        /// </summary>
        public static int getPendingDataCount()
        {
            int retVal = 0;

            if(Monitor.TryEnter(getPendingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    retVal = pending.Count;
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getPendingDataSynchLock());
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Counts pending notes whose wasViewed flag is false. With 5 pending notes of which 2 were
        /// opened, it returns 3; on a lock timeout it returns 0.
        /// </summary>
        public static int getNumberOfUnviewedNotes()
        {
            int retVal = 0;

            if (Monitor.TryEnter(getPendingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    foreach (Note note in pending)
                    {
                        if( note.wasViewed == false )
                            retVal++;
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getPendingDataSynchLock());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Linear search for the first pending note whose key equals the argument. Returning from
        /// inside the try still runs the finally, so the lock is released. A note with a null key
        /// makes Equals throw; that is swallowed and null is returned.
        /// </summary>
        public static Note getPendingNoteFromPrimaryKey(string footNotePrimaryKey)
        {
            if (Monitor.TryEnter(getPendingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    foreach (Note note in pending)
                    {
                        // Equals is called on the stored key, so a null argument just fails to
                        // match rather than throwing.
                        if (note.footNotePrimaryKey.Equals(footNotePrimaryKey))
                            return note;
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getPendingDataSynchLock());
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as the pending lookup, over the managing list under its own
        /// lock. Returns null on no match, a lock timeout or a swallowed exception.
        /// </summary>
        public static Note getManagingNoteFromPrimaryKey(string footNotePrimaryKey)
        {
            if (Monitor.TryEnter(getManagingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    foreach (Note note in managing)
                    {
                        if (note.footNotePrimaryKey.Equals(footNotePrimaryKey))
                            return note;
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getManagingDataSynchLock());
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match search over the in-progress list under its lock. Returns null when the
        /// key is absent or the lock is not free within 5 seconds.
        /// </summary>
        public static Note getMyTasksNoteFromPrimaryKey(string footNotePrimaryKey)
        {
            if (Monitor.TryEnter(getMyTasksDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    foreach (Note note in mytasks)
                    {
                        if (note.footNotePrimaryKey.Equals(footNotePrimaryKey))
                            return note;
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyTasksDataSynchLock());
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match search over the completed list under its lock, with null as the miss
        /// result.
        /// </summary>
        public static Note getMyCompletedNoteFromPrimaryKey(string footNotePrimaryKey)
        {
            if (Monitor.TryEnter(getMyCompletedDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    foreach (Note note in mycompleted)
                    {
                        if (note.footNotePrimaryKey.Equals(footNotePrimaryKey))
                            return note;
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyCompletedDataSynchLock());
                }
            }
            return null;
        }

        /// <summary>
        /// The first read takes no lock, for speed in adapter callbacks. The lock is only taken
        /// when that read throws. For example, position 5 on a 3-item list throws, the locked retry
        /// throws again, and null is returned.
        /// </summary>
        public static Note getPendingData(int position)
        {
            Note retVal = null;

            try
            {
                retVal = pending[position];
            }
            catch (Exception e)
            {
                // A read that failed because the list changed mid-call is retried here while the
                // pending lock is held, so no loader can be rewriting the list during it.
                if (Monitor.TryEnter(getPendingDataSynchLock(), tryEnterTimeout))
                {
                    try
                    {
                        retVal = pending[position];
                    }
                    catch (Exception e2)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getPendingDataSynchLock());
                    }
                }
            }

            return retVal;
        }

        private static object getPendingDataSynchLock()
        {
            return pendingDataSynchLock;
        }

        private static object getConversationDataSynchLock()
        {
            return conversationDataSynchLock;
        }

        /// <summary>
        /// Flips the stored flag and returns the new value; a visible category becomes hidden and
        /// false is returned. A key missing from the table makes the indexer throw
        /// KeyNotFoundException to the caller.
        /// </summary>
        public static bool swapCategoryVisibility(string key)
        {
            CategoriesToViewDetails value = categoriesDictionary[key];

            if (value != null)
            {
                if (value.isVisible)
                {
                    value.isVisible = false;
                }
                else
                {
                    value.isVisible = true;
                }
            }

            return value.isVisible;
        }

        /// <summary>
        /// Rebuilds the category table from every original-type note in the store, not only the
        /// notes currently in the filtered lists. A category hidden by the user still gets counted
        /// and listed here.
        /// </summary>
        public static Dictionary<String, CategoriesToViewDetails> getAllCategories()
        {
            Dictionary<String, CategoriesToViewDetails> categoriesDictionaryLocal = new Dictionary<String, CategoriesToViewDetails>();

            // Fetches a fresh list of note-detail groups; the nested loops flatten them.
            List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();
            

            foreach( List<NoteDetails> noteDetailsList in noteDetailsListList )
            {
                foreach( NoteDetails noteDetails in noteDetailsList )
                {
                    // Only original-type notes create or count categories, matching the filter the
                    // loaders use.
                    if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal )
                    {
                        if (string.IsNullOrEmpty(noteDetails.note.taskCategory))
                        {
                            // A note without a category is written back with the localised
                            // uncategorized name. It then counts under the same key includeTask
                            // looks up for empty categories.
                            noteDetails.note.taskCategory = Application.Context.Resources.GetString(Resource.String.uncategorized);
                        }

                        populateCategoriesDictionary(noteDetails.note.taskCategory, categoriesDictionaryLocal, noteDetails.note);
                    }
                }
            }

            // The old table must survive until this point, because populateCategoriesDictionary
            // copies each category's visibility from it. Clearing it before the loop would reset
            // every category to its default visibility. The old object is emptied in place, so any
            // caller still holding the dictionary returned earlier sees it empty.
            categoriesDictionary.Clear();
            categoriesDictionary = categoriesDictionaryLocal;

            // Rebuilds the table with entries inserted in ascending key order under the default
            // string comparison.
            categoriesDictionary = categoriesDictionary.OrderBy((u) => u.Key).ToDictionary(z => z.Key, y => y.Value);

            return categoriesDictionary;
        }

        /// <summary>
        /// Adds one note to the local table under its category. The note counts under the tab where
        /// it is found. A public-subtype note written by the current user also counts under
        /// Managing when it was placed elsewhere. For example, your own public note that a
        /// recipient accepted counts once as Doing and once as Managing.
        /// </summary>
        private static void populateCategoriesDictionary( string taskCategory, Dictionary<string, CategoriesToViewDetails> localCategoriesDictionary, Note note)
        {
            // Finds the tab by checking the in-memory lists first and only then the database. Each
            // check takes that list's lock, so a long-running reload can make this wait up to 5
            // seconds per list.
            CategoriesToViewDetails.TaskStatus taskStatus = getNoteCarouselLocation(note.footNotePrimaryKey);

            if (localCategoriesDictionary.ContainsKey(taskCategory))
            {
                localCategoriesDictionary[taskCategory].updateCategoryCount(taskStatus);
                // The extra Managing count is skipped when the note was already placed under
                // Managing, so such a note is not counted twice in that tab.
                if ((taskStatus != CategoriesToViewDetails.TaskStatus.Managing) && (note.footNoteSubType == (int)FooterSubTypes.FooterSubTypePublic) && (Utils.currentUser.userPrimaryKey == note.userPrimaryKey))
                {
                    localCategoriesDictionary[taskCategory].updateCategoryCount(CategoriesToViewDetails.TaskStatus.Managing);
                }
            }
            else
            {
                CategoriesToViewDetails categoriesToViewDetails = new CategoriesToViewDetails(taskStatus);

                // Reads the previous table, not the local one, so a category the user had hidden
                // stays hidden after the rebuild. A category appearing for the first time keeps
                // the constructor's default visibility.
                if( categoriesDictionary.ContainsKey(taskCategory))
                {
                    categoriesToViewDetails.isVisible = categoriesDictionary[taskCategory].isVisible;
                }

                localCategoriesDictionary.Add(taskCategory, categoriesToViewDetails);
                if ((taskStatus != CategoriesToViewDetails.TaskStatus.Managing) && (note.footNoteSubType == (int)FooterSubTypes.FooterSubTypePublic) && (Utils.currentUser.userPrimaryKey == note.userPrimaryKey))
                {
                    localCategoriesDictionary[taskCategory].updateCategoryCount(CategoriesToViewDetails.TaskStatus.Managing);
                }
            }
        }

        /// <summary>
        /// Checks the lists in a fixed order (pending, in progress, completed, managing) and
        /// returns the first hit. An own outbound note that sits in both the in-progress and
        /// managing lists is therefore reported as Doing.
        /// </summary>
        private static CategoriesToViewDetails.TaskStatus getNoteCarouselLocation(string footNotePrimaryKey)
        {
            Note pendingNote = getPendingNoteFromPrimaryKey(footNotePrimaryKey);
            if (pendingNote != null)
            {
                return CategoriesToViewDetails.TaskStatus.Pending;
            }

            Note myTasknote = getMyTasksNoteFromPrimaryKey(footNotePrimaryKey);
            if (myTasknote != null)
            {
                return CategoriesToViewDetails.TaskStatus.Doing;
            }

            Note myCompletedNote = getMyCompletedNoteFromPrimaryKey(footNotePrimaryKey);
            if (myCompletedNote != null)
            {
                return CategoriesToViewDetails.TaskStatus.Done;
            }

            Note managingNote = getManagingNoteFromPrimaryKey(footNotePrimaryKey);
            if (managingNote != null)
            {
                return CategoriesToViewDetails.TaskStatus.Managing;
            }

            // Reached for notes filtered out of every list, such as those in hidden categories, so
            // their tab is derived from the stored accept status instead.
            return inWhichTabDoesThisNoteBelong(footNotePrimaryKey);
        }

        /// <summary>
        /// Maps a note's stored accept status to a tab using the same status groups the loaders
        /// use. A note missing from the database counts as Pending.
        /// </summary>
        private static CategoriesToViewDetails.TaskStatus inWhichTabDoesThisNoteBelong(string footNotePrimaryKey)
        {
            Note thisNote = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);

            if (thisNote == null)
            {
                return CategoriesToViewDetails.TaskStatus.Pending;
            }
            else
            {
                NoteAcceptStatus myNoteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(thisNote.footNotePrimaryKey);
                if (myNoteAcceptStatus != null)
                {
                    // Waiting-delivered and viewed notes are pending, and accepted, blocked or
                    // paused ones are in progress. These are the same groups LoadMyData uses.
                    if (myNoteAcceptStatus.acceptStatusValue == StatusTypes.WaitingDelivered || myNoteAcceptStatus.acceptStatusValue == StatusTypes.Viewed)
                    {
                        return CategoriesToViewDetails.TaskStatus.Pending;
                    }
                    else if (myNoteAcceptStatus.acceptStatusValue == StatusTypes.Accepted ||
                        myNoteAcceptStatus.acceptStatusValue == StatusTypes.Blocked ||
                        myNoteAcceptStatus.acceptStatusValue == StatusTypes.Paused)
                    {
                        return CategoriesToViewDetails.TaskStatus.Doing;
                    }
                    else if ((myNoteAcceptStatus.acceptStatusValue == StatusTypes.Completed) && (!SigR.shouldTerminateExpiredCompletedConversation(thisNote.footNotePrimaryKey)))
                    {
                        // A completed note whose conversation SigR reports as due for termination
                        // is not counted as Done; it falls through to the author check below.
                        return CategoriesToViewDetails.TaskStatus.Done;
                    }
                }

                // Notes with no accept status, or one outside the groups above, go to Managing
                // when the current user wrote them. For example, an expired completed note by you
                // lands in Managing, while one written by someone else lands in Pending.
                if (Utils.currentUser.userPrimaryKey == thisNote.userPrimaryKey)
                {
                    return CategoriesToViewDetails.TaskStatus.Managing;
                }
            }

            return CategoriesToViewDetails.TaskStatus.Pending;
        }

        /// <summary>
        /// The lists are cleared first, so a failed LoadMyData leaves them empty rather than
        /// holding old data. The clear and the load hold every list's lock, so readers see the old
        /// lists or the new ones. Each tab is redrawn after the load finishes.
        /// </summary>
        public static void reloadAllNotes()
        {
            // The locks are nested in the file's standard order, so this cannot deadlock against
            // the two-list loaders that take a subset in the same order.
            lock (getPendingDataSynchLock())
            lock (getMyTasksDataSynchLock())
            lock (getManagingDataSynchLock())
            lock (getMyCompletedDataSynchLock())
            {
                pending.Clear();
                mytasks.Clear();
                managing.Clear();
                mycompleted.Clear();
                LoadMyData();
            }
            // The redraws run after every lock is released, so view code that reads counts or
            // items does not wait on this reload.
            MyPagerAdapterDRADERIO.redrawPendingTasksView();
            MyPagerAdapterDRADERIO.redrawMyTasksView();
            MyPagerAdapterDRADERIO.redrawDoneView();
            MyPagerAdapterDRADERIO.redrawManagingTasksView();
        }

        /// <summary>
        /// Missing keys and null entries are ignored silently, so setting visibility for a category
        /// not yet built by getAllCategories has no effect.
        /// </summary>
        public static void setTaskCategoryVisibility(string taskCategory, bool visibility)
        {
            if (!categoriesDictionary.ContainsKey(taskCategory))
                return;

            CategoriesToViewDetails categoriesToViewDetails = categoriesDictionary[taskCategory];

            if (categoriesToViewDetails == null)
                return;

            categoriesToViewDetails.isVisible = visibility;

            return;
        }

        /// <summary>
        /// An unknown category reads as hidden here, while includeTask treats the same case as
        /// visible. Callers using this for checkbox state and includeTask for filtering can see
        /// different answers before getAllCategories runs.
        /// </summary>
        public static bool getTaskCategoryVisibility(string taskCategory)
        {
            if (!categoriesDictionary.ContainsKey(taskCategory))
                return false;

            CategoriesToViewDetails categoriesToViewDetails = categoriesDictionary[taskCategory];

            if (categoriesToViewDetails == null)
                return false;

            return categoriesToViewDetails.isVisible;
        }

        /// <summary>
        /// A category not in the table, or one with a null entry, counts as visible. This lets
        /// notes in new categories show before getAllCategories has run. An empty category is read
        /// under the uncategorized key, as getAllCategories stores it.
        /// </summary>
        private static bool includeTask(string taskCategory)
        {
            if (string.IsNullOrEmpty(taskCategory))
                taskCategory = Application.Context.Resources.GetString(Resource.String.uncategorized);

            if (!categoriesDictionary.ContainsKey(taskCategory))
                return true;

            CategoriesToViewDetails categoriesToViewDetails = categoriesDictionary[taskCategory];

            if (categoriesToViewDetails == null)
                return true;

            return categoriesToViewDetails.isVisible;
        }

        /// <summary>
        /// Returns true when some category visible in the shared table is absent from the caller's
        /// map or marked true there. With shared {A visible, B hidden}, the map {A false} gives
        /// false, while an empty map gives true through A. An empty shared table always gives
        /// false.
        /// </summary>
        public static bool reconcileAnyCategoriesSelected(Dictionary<string, bool> categoriesDictionaryLocal)
        {

            foreach (KeyValuePair<string, CategoriesToViewDetails> entry in categoriesDictionary)
            {
                // Seeking Visibility TRUE
                if (entry.Value.isVisible)
                {
                    // isVisible categoriesToViewDetails is TRUE, seek a categoriesDictionaryLocal that is either TRUE or NOT SET
                    if ((!categoriesDictionaryLocal.ContainsKey(entry.Key)) || (categoriesDictionaryLocal[entry.Key] == true))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty table returns true, because no entry fails the check.
        /// </summary>
        public static bool areAllCategoriesSelected()
        {
            foreach (KeyValuePair<string, CategoriesToViewDetails> entry in categoriesDictionary)
            {
                if (entry.Value.isVisible == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Appends notes to the lists without clearing them first. Callers must pass empty lists,
        /// as the static constructor and reloadAllNotes do, or notes are duplicated. Any exception,
        /// including a database-init failure, is swallowed, and the lists keep whatever was added
        /// before the failure.
        /// </summary>
        private static void LoadMyData()
        {
            try
            {
                // Database initialisation must succeed before the current user or any notes can be
                // read; a failure jumps straight to the catch and nothing is loaded.
                if (!FFNDB.initDB(Application.Context.Assets))
                {
                    throw new Exception("initDB Failure!");
                }

                // Sets the shared current user that the author checks below and elsewhere compare
                // against.
                Utils.currentUser = API.getCurrentUserInfoLocal();

                List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                {
                    foreach (NoteDetails noteDetails in noteDetailsList)
                    {
                        if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal)
                        {
                            // Managing takes the user's own outbound notes regardless of accept
                            // status. A note can therefore also land in one of the status lists
                            // below. Unlike LoadMyManagingData, terminated notes are not excluded
                            // here.
                            if (noteDetails.noteDirection == NoteDirection.Outbound &&
                                noteDetails.note.userPrimaryKey == Utils.currentUser.userPrimaryKey &&
                                includeTask(noteDetails.note.taskCategory))
                            {
                                managing.Add(noteDetails.note);
                            }

                            // The three status checks below test one value, so a note lands in at
                            // most one of pending, in-progress or completed.
                            if (noteDetails.noteAcceptStatus != null)
                            {
                                if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.WaitingDelivered ||
                                    noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Viewed)
                                {
                                    if (includeTask(noteDetails.note.taskCategory))
                                    {
                                        pending.Add(noteDetails.note);
                                    }
                                }
                                // Accepted, blocked and paused notes all share the in-progress
                                // list.
                                if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Accepted ||
                                    noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Blocked ||
                                    noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Paused)
                                {
                                    if (includeTask(noteDetails.note.taskCategory))
                                    {
                                        // Alter noteDetails.note statusType to position EditTaskActivity correctly
                                        noteDetails.note.statusType = noteDetails.noteAcceptStatus.acceptStatusValue;
                                        mytasks.Add(noteDetails.note);
                                    }
                                }
                                // Completed notes are skipped when SigR says their conversation
                                // has expired, the same rule inWhichTabDoesThisNoteBelong applies.
                                if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Completed &&
                                    !SigR.shouldTerminateExpiredCompletedConversation(noteDetails.note.footNotePrimaryKey) &&
                                    includeTask(noteDetails.note.taskCategory))
                                {
                                    mycompleted.Add(noteDetails.note);
                                }
                            }
                        }
                    }
                }

                // Sorting happens after all four lists are filled and before counts are posted, so
                // the UI never shows the lists in load order.
                sortAll();

                // The count getters inside take each list lock with the 5-second timeout. A count
                // that cannot get its lock shows as 0. If mainActivity is still null during the
                // first load, the exception is swallowed after the lists are already filled.
                MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                {
                    MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.Pending, getPendingDataCount());
                    MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.MyTasks, getMyTasksDataCount());
                    MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.doneTasks, getMyCompletedDataCount());
                    MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.Managing, getManagingDataCount());
                });
                
            }
            catch (Exception e)
            {
                // Ignore any crash. We tried!
            }
        }

        /// <summary>
        /// Reloads only the pending list. If the lock is not free within 2 seconds, the call does
        /// nothing and the old list stays.
        /// </summary>
        public static void LoadMyPendingData()
        {
            if (Monitor.TryEnter(getPendingDataSynchLock(), tryEnterUITimeout))
            {
                // Cleared outside the try but while the lock is held. A failed fetch below leaves
                // the pending tab empty, and the finally still releases the lock.
                pending.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                                noteDetails.noteAcceptStatus != null)
                            {
                                if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.WaitingDelivered ||
                                    noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Viewed)
                                {
                                    if (includeTask(noteDetails.note.taskCategory))
                                    {
                                        pending.Add(noteDetails.note);
                                    }
                                }
                            }
                        }
                    }

                    sortPending();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.Pending, getPendingDataCount());
                    });

                    // The redraw is requested while the pending lock is still held; the lock is
                    // released in the finally afterwards.
                    MyPagerAdapterDRADERIO.redrawPendingTasksView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getPendingDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Removes by index, so every later item shifts down by one and adapter positions must be
        /// refreshed. An out-of-range index or a lock timeout leaves the list unchanged without
        /// error. The tab count is not updated here.
        /// </summary>
        public static void DeletePendingListItem(int position)
        {
            if (Monitor.TryEnter(getPendingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    pending.RemoveAt(position);
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getPendingDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Same index-based removal for the in-progress list. Bad positions and lock timeouts are
        /// ignored, and later items shift down by one.
        /// </summary>
        public static void DeleteMyTaskListItem(int position)
        {
            if (Monitor.TryEnter(getMyTasksDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    mytasks.RemoveAt(position);
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyTasksDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Same index-based removal for the completed list, with the same silent handling of bad
        /// positions and lock timeouts.
        /// </summary>
        public static void DeleteCompletedListItem(int position)
        {
            if (Monitor.TryEnter(getMyCompletedDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    mycompleted.RemoveAt(position);
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyCompletedDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Only notes the user received, or takes part in as a sender, are kept. Unlike LoadMyData,
        /// the list is cleared before any error can occur, so a failed read leaves this tab empty.
        /// </summary>
        public static void LoadMyTaskData()
        {
            // Uses a blocking lock rather than TryEnter, so this reload always runs and waits as
            // long as another holder keeps the lock.
            lock (getMyTasksDataSynchLock())
            {
                mytasks.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            // The same sender or inbound filter is used in the other per-tab loaders.
                            // LoadMyData and LoadMyPendingData do not use it.
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                                (FFNDB.isParticipatingSender(noteDetails.note.footNotePrimaryKey) || (noteDetails.noteDirection == FFNHRLayer.NoteDirection.Inbound)))
                            {
                                if (noteDetails.noteAcceptStatus != null)
                                {
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Accepted ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Blocked ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Paused)
                                    {
                                        if (includeTask(noteDetails.note.taskCategory))
                                        {
                                            // Alter noteDetails.note statusType to position EditTaskActivity correctly
                                            noteDetails.note.statusType = noteDetails.noteAcceptStatus.acceptStatusValue;
                                            mytasks.Add(noteDetails.note);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Sorting uses the current sortBy only for this list; the other lists keep
                    // their existing order.
                    sortMyTasks();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.MyTasks, getMyTasksDataCount());
                    });

                    MyPagerAdapterDRADERIO.redrawMyTasksView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
            }
        }

        /// <summary>
        /// Rebuilds only the completed list under a blocking lock. Unlike LoadMyData, completed
        /// notes are kept here without the SigR expiry check.
        /// </summary>
        public static void LoadMyCompletedData()
        {
            lock (getMyCompletedDataSynchLock())
            {
                mycompleted.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                                (FFNDB.isParticipatingSender(noteDetails.note.footNotePrimaryKey) || (noteDetails.noteDirection == FFNHRLayer.NoteDirection.Inbound)))
                            {
                                if (noteDetails.noteAcceptStatus != null)
                                {
                                    // Only Completed status qualifies, and hidden categories are
                                    // still filtered through includeTask.
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Completed &&
                                        includeTask(noteDetails.note.taskCategory))
                                    {
                                        mycompleted.Add(noteDetails.note);
                                    }
                                }
                            }
                        }

                    }

                    sortCompleted();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.doneTasks, getMyCompletedDataCount());
                    });

                    MyPagerAdapterDRADERIO.redrawDoneView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
            }
        }

        /// <summary>
        /// One fetch fills both the in-progress and completed lists, so a note moving from one to
        /// the other is never seen in both or in neither.
        /// </summary>
        public static void LoadMyTaskAndMyCompletedData()
        {
            // Takes the in-progress lock before the completed lock, matching the order in
            // reloadAllNotes.
            lock (getMyTasksDataSynchLock())
            lock (getMyCompletedDataSynchLock())
            {
                mytasks.Clear();
                mycompleted.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                               (FFNDB.isParticipatingSender(noteDetails.note.footNotePrimaryKey) || (noteDetails.noteDirection == FFNHRLayer.NoteDirection.Inbound)))
                            {
                                if (noteDetails.noteAcceptStatus != null)
                                {
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Accepted ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Blocked ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Paused)
                                    {
                                        if (includeTask(noteDetails.note.taskCategory))
                                        {
                                            // Alter noteDetails.note statusType to position EditTaskActivity correctly
                                            noteDetails.note.statusType = noteDetails.noteAcceptStatus.acceptStatusValue;
                                            mytasks.Add(noteDetails.note);
                                        }
                                    }
                                    // This check runs independently of the one above; because the
                                    // status is a single value, a note still lands in at most one
                                    // list.
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Completed &&
                                        includeTask(noteDetails.note.taskCategory))
                                    {
                                        mycompleted.Add(noteDetails.note);
                                    }
                                }
                            }
                        }

                    }

                    sortMyTasks();
                    sortCompleted();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.MyTasks, getMyTasksDataCount());
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.doneTasks, getMyCompletedDataCount());
                    });

                    MyPagerAdapterDRADERIO.redrawMyTasksView();
                    MyPagerAdapterDRADERIO.redrawDoneView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
            }
        }

        /// <summary>
        /// Rebuilds the pending and in-progress lists from one fetch, under both locks. A note that
        /// moves from pending to accepted is therefore updated in both tabs together.
        /// </summary>
        public static void LoadMyTaskAndPendingData()
        {
            // Pending is locked before in-progress, as in reloadAllNotes.
            lock (getPendingDataSynchLock())
            lock (getMyTasksDataSynchLock())
            {
                pending.Clear();
                mytasks.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                               (FFNDB.isParticipatingSender(noteDetails.note.footNotePrimaryKey) || (noteDetails.noteDirection == FFNHRLayer.NoteDirection.Inbound)))
                            {
                                if (noteDetails.noteAcceptStatus != null)
                                {
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.WaitingDelivered ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Viewed)
                                    {
                                        if (includeTask(noteDetails.note.taskCategory))
                                        {
                                            pending.Add(noteDetails.note);
                                        }
                                    }
                                    if (noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Accepted ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Blocked ||
                                        noteDetails.noteAcceptStatus.acceptStatusValue == StatusTypes.Paused)
                                    {
                                        if (includeTask(noteDetails.note.taskCategory))
                                        {
                                            // Alter noteDetails.note statusType to position EditTaskActivity correctly
                                            noteDetails.note.statusType = noteDetails.noteAcceptStatus.acceptStatusValue;
                                            mytasks.Add(noteDetails.note);
                                        }
                                    }
                                }
                            }
                        }

                    }

                    sortPending();
                    sortMyTasks();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.Pending, getPendingDataCount());
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.MyTasks, getMyTasksDataCount());
                    });

                    MyPagerAdapterDRADERIO.redrawPendingTasksView();
                    MyPagerAdapterDRADERIO.redrawMyTasksView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
            }
        }

        /// <summary>
        /// Updates the file fields of the first conversation entry with a matching key; later
        /// duplicates are left alone. A null conversation list or a lock timeout means nothing
        /// changes.
        /// </summary>
        public static void updateLoadedConversationNote(string footNoteFile, string fileNameFull, string footNotePrimaryKey)
        {
            if (Monitor.TryEnter(getConversationDataSynchLock(), tryEnterTimeout))
            {
                try
                {

                    if( TaskConversationParcel.noteDetailsList != null )
                    {
                        // The matched entry's Note object is changed in place, so any view already
                        // holding that entry sees the new file names.
                        foreach (NoteDetails noteDetails in TaskConversationParcel.noteDetailsList)
                        {
                            if (noteDetails.note.footNotePrimaryKey.Equals(footNotePrimaryKey))
                            {
                                noteDetails.note.fileNameFull = fileNameFull;
                                noteDetails.note.footNoteFile = footNoteFile;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getConversationDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Returns 0 on a lock timeout, and also when the conversation list is null, because the
        /// resulting exception is swallowed.
        /// </summary>
        public static int getTaskConversationDataCount()
        {
            int retVal = 0;

            if (Monitor.TryEnter(getConversationDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    // A null list throws here and is caught, giving 0 rather than an error.
                    retVal = TaskConversationParcel.noteDetailsList.Count;
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getConversationDataSynchLock());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Appends under the conversation lock. When the list is null or the lock is not free
        /// within 5 seconds, the detail is dropped without error.
        /// </summary>
        public static void addTaskConversationNoteDetail(NoteDetails noteDetail)
        {
            if (Monitor.TryEnter(getConversationDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    TaskConversationParcel.noteDetailsList.Add(noteDetail);
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getConversationDataSynchLock());
                }
            }
        }

        /// <summary>
        /// Reads without the lock first and retries under it only when that read throws. An
        /// out-of-range position or a null list returns null.
        /// </summary>
        public static NoteDetails getTaskConversationNoteDetail(int position)
        {
            NoteDetails retVal = null;

            try
            {
                retVal = TaskConversationParcel.noteDetailsList[position];
            }
            catch (Exception e)
            {
                if (Monitor.TryEnter(getConversationDataSynchLock(), tryEnterTimeout))
                {
                    try
                    {
                        retVal = TaskConversationParcel.noteDetailsList[position];
                    }
                    catch (Exception e2)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getConversationDataSynchLock());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs only while a conversation activity is registered. With a 2-second wait, a busy lock
        /// means the reload is skipped and the current list stays.
        /// </summary>
        public static void loadLatestConversationList(string conversationKey)
        {
            if( TaskConversationParcel.taskConversationActivity != null )
            {
                if (Monitor.TryEnter(getConversationDataSynchLock(), tryEnterUITimeout))
                {
                    try
                    {
                        // Replaces the whole list object rather than editing it, so code holding
                        // the old list keeps reading stale entries.
                        TaskConversationParcel.noteDetailsList = API.getNoteDetailsForConversation(conversationKey);
                        // The refresh is called while the conversation lock is still held, so code
                        // it reaches that uses the conversation lock from another thread has to
                        // wait for it.
                        TaskConversationParcel.taskConversationActivity.refreshTaskConversation();
                    }
                    catch (Exception e)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getConversationDataSynchLock());
                    }
                }
            }
        }
        /// <summary>
        /// Uses a separate managing-specific fetch and a stricter filter than LoadMyData. Own
        /// outbound original notes whose own statusType is Terminated or Terminating are excluded
        /// here.
        /// </summary>
        public static void LoadMyManagingData()
        {
            lock (getManagingDataSynchLock())
            {
                managing.Clear();

                try
                {
                    List<List<NoteDetails>> noteDetailsListList = API.getManagingNoteInfo();

                    foreach (List<NoteDetails> noteDetailsList in noteDetailsListList)
                    {
                        foreach (NoteDetails noteDetails in noteDetailsList)
                        {
                            // The terminated checks read the note's statusType, not the accept
                            // status. The in-progress loaders overwrite that field with the accept
                            // status, which can change the result for a shared Note object.
                            if (noteDetails.note.footNoteType == (int)FooterNoteTypes.FooterNoteTypeOriginal &&
                                noteDetails.note.statusType != StatusTypes.Terminated &&
                                noteDetails.note.statusType != StatusTypes.Terminating &&
                                noteDetails.noteDirection == NoteDirection.Outbound &&
                                noteDetails.note.userPrimaryKey == Utils.currentUser.userPrimaryKey &&
                                includeTask(noteDetails.note.taskCategory))
                            {
                                managing.Add(noteDetails.note);
                            }
                        }
                    }

                    sortManaging();

                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        MyPagerAdapterDRADERIO.setTabTextCount((int)PageSliderPosition.Managing, getManagingDataCount());
                    });

                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty list or a lock not free within 5 seconds.
        /// </summary>
        public static int getManagingDataCount()
        {
            int retVal = 0;

            if (Monitor.TryEnter(getManagingDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    retVal = managing.Count;
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getManagingDataSynchLock());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Unlocked read first, locked retry on failure, and null when both fail, the same as
        /// getPendingData.
        /// </summary>
        public static Note getManagingData(int position)
        {
            Note retVal = null;

            try
            {
                retVal = managing[position];
            }
            catch (Exception e)
            {
                if (Monitor.TryEnter(getManagingDataSynchLock(), tryEnterTimeout))
                {
                    try
                    {
                        retVal = managing[position];
                    }
                    catch (Exception e2)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getManagingDataSynchLock());
                    }
                }
            }

            return retVal;
        }


        private static object getManagingDataSynchLock()
        {
            return managingDataSynchLock;
        }

        /// <summary>
        /// Count of the in-progress list, or 0 on a lock timeout.
        /// </summary>
        public static int getMyTasksDataCount()
        {
            int retVal = 0;

            if (Monitor.TryEnter(getMyTasksDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    retVal = mytasks.Count;
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyTasksDataSynchLock());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same unlocked-then-locked read for the in-progress list; returns null for an
        /// out-of-range position.
        /// </summary>
        public static Note getMyTasksData(int position)
        {
            Note retVal = null;

            try
            {
                retVal = mytasks[position];
            }
            catch (Exception e)
            {
                if (Monitor.TryEnter(getMyTasksDataSynchLock(), tryEnterTimeout))
                {
                    try
                    {
                        retVal = mytasks[position];
                    }
                    catch (Exception e2)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getMyTasksDataSynchLock());
                    }
                }
            }

            return retVal;
        }

        private static object getMyTasksDataSynchLock()
        {
            return myTasksDataSynchLock;
        }

        /// <summary>
        /// Count of the completed list, or 0 on a lock timeout.
        /// </summary>
        public static int getMyCompletedDataCount()
        {
            int retVal = 0;

            if (Monitor.TryEnter(getMyCompletedDataSynchLock(), tryEnterTimeout))
            {
                try
                {
                    retVal = mycompleted.Count;
                }
                catch (Exception e)
                {
                    // Ignore any crash, most likely due to request exchange failure
                }
                finally
                {
                    Monitor.Exit(getMyCompletedDataSynchLock());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same unlocked-then-locked read for the completed list, with null when the position is
        /// out of range.
        /// </summary>
        public static Note getMyCompletedData(int position)
        {
            Note retVal = null;

            try
            {
                retVal = mycompleted[position];
            }
            catch (Exception e)
            {
                if (Monitor.TryEnter(getMyCompletedDataSynchLock(), tryEnterTimeout))
                {
                    try
                    {
                        retVal = mycompleted[position];
                    }
                    catch (Exception e2)
                    {
                        // Ignore any crash, most likely due to request exchange failure
                    }
                    finally
                    {
                        Monitor.Exit(getMyCompletedDataSynchLock());
                    }
                }
            }

            return retVal;
        }

        private static object getMyCompletedDataSynchLock()
        {
            return myCompletedDataSynchLock;
        }

        /// <summary>
        /// Chooses a list from an accept status: accepted, blocked and paused use the in-progress
        /// list, and completed uses the completed list. For example, Paused returns the in-progress
        /// count. Any other status returns 0.
        /// </summary>
        public static int getMyDataCount(StatusTypes statusType)
        {
            if (statusType == StatusTypes.Accepted ||
                statusType == StatusTypes.Blocked ||
                statusType == StatusTypes.Paused)
            {
                return getMyTasksDataCount();
            }
            else if (statusType == StatusTypes.Completed)
            {
                return getMyCompletedDataCount();
            }

            return 0;
        }

        /// <summary>
        /// Uses the same status-to-list mapping as getMyDataCount; a status outside those groups
        /// returns null.
        /// </summary>
        public static Note getMyData(StatusTypes statusType, int position)
        {
            if (statusType == StatusTypes.Accepted ||
                statusType == StatusTypes.Blocked ||
                statusType == StatusTypes.Paused)
            {
                return getMyTasksData(position);
            }
            else if (statusType == StatusTypes.Completed)
            {
                return getMyCompletedData(position);
            }

            return null;
        }

        /// <summary>
        /// Sorts all four lists with the comparer for the current sortBy. It takes no lock itself,
        /// so the caller must hold any locks; reloadAllNotes holds all four around the load that
        /// calls it. List.Sort is not stable, so items that compare equal may swap places between
        /// sorts.
        /// </summary>
        public static void sortAll()
        {
            // Only one branch can match, since sortBy holds a single value. An out-of-range value
            // leaves every list unsorted.
            if (sortBy == SortBy.DueDate)
            {
                pending.Sort(taskDueDateSorter);
                mytasks.Sort(taskDueDateSorter);
                managing.Sort(taskDueDateSorter);
                mycompleted.Sort(taskDueDateSorter);
            }
            if (sortBy == SortBy.LastMessageReceived)
            {
                pending.Sort(taskLastMessageSorter);
                mytasks.Sort(taskLastMessageSorter);
                managing.Sort(taskLastMessageSorter);
                mycompleted.Sort(taskLastMessageSorter);
            }
            if (sortBy == SortBy.PostDate)
            {
                pending.Sort(taskPostDateSorter);
                mytasks.Sort(taskPostDateSorter);
                managing.Sort(taskPostDateSorter);
                mycompleted.Sort(taskPostDateSorter);
            }
            if (sortBy == SortBy.Priority)
            {
                pending.Sort(taskPrioritySorter);
                mytasks.Sort(taskPrioritySorter);
                managing.Sort(taskPrioritySorter);
                mycompleted.Sort(taskPrioritySorter);
            }
            if (sortBy == SortBy.Author)
            {
                pending.Sort(taskAuthorSorter);
                mytasks.Sort(taskAuthorSorter);
                managing.Sort(taskAuthorSorter);
                mycompleted.Sort(taskAuthorSorter);
            }
        }

        /// <summary>
        /// Sorts only the pending list. Callers call it while holding the pending lock.
        /// </summary>
        private static void sortPending()
        {
            if (sortBy == SortBy.DueDate)
            {
                pending.Sort(taskDueDateSorter);
            }
            if (sortBy == SortBy.LastMessageReceived)
            {
                pending.Sort(taskLastMessageSorter);
            }
            if (sortBy == SortBy.PostDate)
            {
                pending.Sort(taskPostDateSorter);
            }
            if (sortBy == SortBy.Priority)
            {
                pending.Sort(taskPrioritySorter);
            }
            if (sortBy == SortBy.Author)
            {
                pending.Sort(taskAuthorSorter);
            }
        }

        /// <summary>
        /// Sorts only the in-progress list; the loaders that call it already hold the in-progress
        /// lock.
        /// </summary>
        private static void sortMyTasks()
        {
            if (sortBy == SortBy.DueDate)
            {
                mytasks.Sort(taskDueDateSorter);
            }
            if (sortBy == SortBy.LastMessageReceived)
            {
                mytasks.Sort(taskLastMessageSorter);
            }
            if (sortBy == SortBy.PostDate)
            {
                mytasks.Sort(taskPostDateSorter);
            }
            if (sortBy == SortBy.Priority)
            {
                mytasks.Sort(taskPrioritySorter);
            }
            if (sortBy == SortBy.Author)
            {
                mytasks.Sort(taskAuthorSorter);
            }
        }

        /// <summary>
        /// Sorts only the managing list, called by LoadMyManagingData inside its lock.
        /// </summary>
        private static void sortManaging()
        {
            if (sortBy == SortBy.DueDate)
            {
                managing.Sort(taskDueDateSorter);
            }
            if (sortBy == SortBy.LastMessageReceived)
            {
                managing.Sort(taskLastMessageSorter);
            }
            if (sortBy == SortBy.PostDate)
            {
                managing.Sort(taskPostDateSorter);
            }
            if (sortBy == SortBy.Priority)
            {
                managing.Sort(taskPrioritySorter);
            }
            if (sortBy == SortBy.Author)
            {
                managing.Sort(taskAuthorSorter);
            }
        }

        /// <summary>
        /// Sorts only the completed list, called while the completed lock is held.
        /// </summary>
        private static void sortCompleted()
        {
            if (sortBy == SortBy.DueDate)
            {
                mycompleted.Sort(taskDueDateSorter);
            }
            if (sortBy == SortBy.LastMessageReceived)
            {
                mycompleted.Sort(taskLastMessageSorter);
            }
            if (sortBy == SortBy.PostDate)
            {
                mycompleted.Sort(taskPostDateSorter);
            }
            if (sortBy == SortBy.Priority)
            {
                mycompleted.Sort(taskPrioritySorter);
            }
            if (sortBy == SortBy.Author)
            {
                mycompleted.Sort(taskAuthorSorter);
            }
        }
    }
}
