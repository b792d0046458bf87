/*
 * Drives a four-page Android tab pager (To-Do, Doing, Done, Assign) and reacts to incoming note
 * keys. GetItem creates each page's list fragment and stores it in a static field, so that static
 * redraw methods can later refresh that page's adapter on the UI thread. Tab labels can show a
 * count or blink. NewNoteHandler sorts incoming primary keys into replies and new assignments.
 * Replies update the original note, refresh an open conversation or raise a notification; all
 * assignments are then handled in one pass.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Support.V4.App;

using FFNHRLayer;

using System.Threading.Tasks;
using Object = Java.Lang.Object;
using ICharSequence = Java.Lang.ICharSequence;
using Com.Refractored;
using Android.Net;

namespace DorlaFen.Droid
{
	public class MyPagerAdapterDRADERIO : FragmentPagerAdapter
	{
        /// <summary>
        /// Each page field stays null until the pager calls GetItem for that position. The redraw
        /// methods check for null and do nothing until then.
        /// </summary>
        static PendingFootnoteList pendingFootnoteList;
        static MyTaskList myTasksList;
        static MyTaskList doneTaskList;
        static ManagingFootnoteList managingFootnoteList;

        /// <summary>
        /// Static, so the last adapter constructed decides which activity every static method uses
        /// for tabs, the view pager and the UI thread.
        /// </summary>
        public static MainActivity mainActivity;

        public MyPagerAdapterDRADERIO(Android.Support.V4.App.FragmentManager fm, MainActivity mainActivity) : base(fm)
		{
            MyPagerAdapterDRADERIO.mainActivity = mainActivity;
        }

        /// <summary>
        /// Indexed by the same position values compared against PageSliderPosition elsewhere, so
        /// the order of this array and that enum's values must agree. Its length also sets Count.
        /// </summary>
        static string[] Titles = new string[] {"To-Do", "Doing", "Done", "Assign"};

        /// <summary>
        /// Fades the tab label from 0 to 1 alpha over 150 ms, reversing on each repeat. Six repeats
        /// make seven runs, about 1050 ms, and the last run is forward, so the label ends fully
        /// visible.
        /// </summary>
        public static void blinkTabText(int position)
        {
            var tabStrip = MyPagerAdapterDRADERIO.getTabView();
            TextView tv = (TextView)tabStrip.GetChildAt(position);

            var anim = new AlphaAnimation(0.0f, 1.0f);
            anim.Duration = 150;
            anim.RepeatMode = RepeatMode.Reverse; // do reverse animation
            anim.RepeatCount = 6;
            tv.StartAnimation(anim);
        }

        /// <summary>
        /// A count of 0 restores the plain title. Otherwise, for example, position 0 with count 3
        /// shows "To-Do: 3".
        /// </summary>
        public static void setTabTextCount(int position, int count)
        {
            var tabStrip = MyPagerAdapterDRADERIO.getTabView();
            TextView tv = (TextView)tabStrip.GetChildAt(position);

            if (count == 0)
            {
                tv.Text = Titles[position];
            }
            else
            {
                // The Managing tab uses a localized resource string parsed as HTML instead of its
                // Titles entry, so the label may carry markup.
                if (position == (int)PageSliderPosition.Managing)
                {
                    tv.SetText(Html.FromHtml(Application.Context.Resources.GetString(Resource.String.certify) + ": " + count.ToString()), TextView.BufferType.Spannable); 
                }
                else
                {
                    tv.Text = Titles[position] + ": " + count.ToString();
                }
            }
        }

        /// <summary>
        /// Takes the first child of the tabs view as the strip holding one TextView per tab. The
        /// callers above cast its child at position to TextView.
        /// </summary>
        public static LinearLayout getTabView()
        {
            return (LinearLayout)mainActivity.tabs.GetChildAt(0);
        }

        /// <summary>
        /// Only the MyTasks and Pending pages are refreshed here; the Done and Managing pages need
        /// their own redraw calls. Any exception, such as a destroyed activity, is swallowed.
        /// </summary>
        public static void redrawTheVisibleView()
        {
            try
            {
                if (mainActivity?.viewPager != null)
                {
                        if (mainActivity.viewPager.CurrentItem == (int)PageSliderPosition.MyTasks)
                        {
                            redrawMyTasksView();
                        }
                        if (mainActivity.viewPager.CurrentItem == (int)PageSliderPosition.Pending)
                        {
                            redrawPendingTasksView();
                        }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The notify is posted to the UI thread, so this may be called from any thread. It does
        /// nothing if the activity, pager or adapter is not there yet.
        /// </summary>
        public static void redrawPendingTasksView()
        {
            try
            {
                if (mainActivity?.viewPager != null)
                {
                    if (pendingFootnoteList?.PendingFootnoteAdapter != null)
                    {
                        mainActivity.RunOnUiThread(() =>
                        {
                            pendingFootnoteList.PendingFootnoteAdapter.NotifyDataSetChanged();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same pattern as the pending redraw, applied to the Doing page's list.
        /// </summary>
        public static void redrawMyTasksView()
        {
            try
            {
                if (mainActivity?.viewPager != null)
                {
                    if (myTasksList?.MyTasksAdapter != null)
                    {
                        mainActivity.RunOnUiThread(() =>
                        {
                            myTasksList.MyTasksAdapter.NotifyDataSetChanged();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The Done page is a second MyTaskList built with the Completed status, so it has its own
        /// adapter field.
        /// </summary>
        public static void redrawDoneView()
        {
            try
            {
                if (mainActivity?.viewPager != null)
                {
                    if (doneTaskList?.MyTasksAdapter != null)
                    {
                        mainActivity.RunOnUiThread(() =>
                        {
                            doneTaskList.MyTasksAdapter.NotifyDataSetChanged();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Refreshes the Assign (Managing) page adapter; errors are dropped silently.
        /// </summary>
        public static void redrawManagingTasksView()
        {
            try
            {
                if (mainActivity?.viewPager != null)
                {
                    if (managingFootnoteList?.ManagingFootnoteAdapter != null)
                    {
                        mainActivity.RunOnUiThread(() =>
                        {
                            managingFootnoteList.ManagingFootnoteAdapter.NotifyDataSetChanged();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Returns the page title for the top indicator
        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(Titles[position]);
        }

        /// <summary>
        /// Keeps the base behaviour, under which an existing page fragment is reused rather than
        /// recreated.
        /// </summary>
        public override int GetItemPosition(Object objectValue)
        {
            return base.GetItemPosition(objectValue);
        }

        public override Int32 Count => Titles.Length;

        // Return the Fragment associated with a specified position
        public override Android.Support.V4.App.Fragment GetItem(Int32 position)
        {
            // Each call replaces the matching static field. If a fragment is created again, the
            // redraw methods then target the newest instance.
            if (position == (int)PageSliderPosition.Pending)
            {
                pendingFootnoteList = PendingFootnoteList.PendingFootnoteListFactory();
                return pendingFootnoteList;
            }
            else if (position == (int)PageSliderPosition.MyTasks)
            {
                myTasksList = MyTaskList.MyTaskListFactory(StatusTypes.Accepted);
                return myTasksList;
            }
            else if (position == (int)PageSliderPosition.doneTasks)
            {
                doneTaskList = MyTaskList.MyTaskListFactory(StatusTypes.Completed);
                return doneTaskList;
            }
            else if (position == (int)PageSliderPosition.Managing)
            {
                managingFootnoteList = ManagingFootnoteList.ManagingFootNoteListFactory();
                return managingFootnoteList;
            }
            // Positions that match none of the four PageSliderPosition values give no fragment.
            return null;
        }

        /// <summary>
        /// The caption's first comma-separated token is a lifetime in milliseconds, counted from
        /// the note's post date. For example, 432000000 ms is 5 days, so a note posted on day 0
        /// expires on day 5. A parse failure leaves the database untouched, because the exception
        /// is caught.
        /// </summary>
        static void updateActiveNoteExpirationDate(Note rootNote, string notecaption)
        {
            try
            {
                //"432000000,2019-09-24 11:52:50"
                string[] commatokens = notecaption.Split(',');

                // Parse errors go to the catch below, which keeps one bad caption from stopping
                // the caller's loop.
                rootNote.lifetimeInMillis = Int64.Parse(commatokens[0]);
                rootNote.expirationDate = rootNote.datePosted.AddMilliseconds((double)rootNote.lifetimeInMillis);

                FFNDB.updateActiveNoteExpirationDate(rootNote.lifetimeInMillis, rootNote.footNotePrimaryKey, rootNote.expirationDate);
                API.updateNoteDueDateUI(rootNote);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The caption holds a plain integer priority, and the note stores it in the low two bits
        /// of its rotation field.
        /// </summary>
        static void updateActiveNotePriority(Note rootNote, string notecaption)
        {
            try
            {
                int newPriority = Int32.Parse(notecaption);
                // This clears nothing above bit 1 and replaces the low two bits with newPriority's
                // low two bits. For example, rotation 6 (110) with priority 1 gives 111 & ...11101
                // = 101, which is 5.
                rootNote.rotation = (rootNote.rotation | 0x3) & ((~0x3) | newPriority);

                FFNDB.updateActiveNotePriority(newPriority, rootNote.footNotePrimaryKey);
                API.updateNotePriorityUI(rootNote);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replies (type null or Reply) are acted on at once, one key at a time. All other types
        /// are collected and handled together after the loop. An exception anywhere ends the
        /// remaining keys and skips the assignment step.
        /// </summary>
        internal static void NewNoteHandler(List<string> footNotePrimaryKeyList)
        {
            bool newAssignmentFlag = false;
            List<string> newAssignmentPkList = null;

            try
            {
                var instanceOfOurApplication = Android.App.Application.Context;

                foreach (var footNotePrimaryKey in footNotePrimaryKeyList)
                {
                    // If just one of the notes in the list is of type 1, we have to redraw the assign view
                    // But, we still have to itterate through the whole list and process the message notes
                    int? noteType = FFNDB.getNoteTypeFromPrimaryKey(footNotePrimaryKey);
                    // A key with no type in the database is treated as a reply.
                    if (noteType == null || noteType == (int)FootNoteType.Reply)
                    {
                        Note note = null;
                        string ck = null;
                        var footNoteSubType = FFNDB.getNoteSubTypeFromPrimaryKey(footNotePrimaryKey);
                        // Every subtype branch below looks up the conversation key and the
                        // original note, so ck is already set when the notification step runs.
                        if (footNoteSubType != null)
                        {
                            if (footNoteSubType == (int)FootNoteSubType.DueDateChange)
                            {
                                ck = FFNDB.getNoteConversationKeyFromPK(footNotePrimaryKey);
                                Note originalNote = FFNDB.getOriginalNote(ck);
                                note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
                                // Applies the reply's caption to the original note of the
                                // conversation, not to the reply itself.
                                updateActiveNoteExpirationDate(originalNote, note.caption); // The caption holds the number of millis until reminder
                            }
                            else if (footNoteSubType == (int)FootNoteSubType.TaskPriorityChange)
                            {
                                ck = FFNDB.getNoteConversationKeyFromPK(footNotePrimaryKey);
                                Note originalNote = FFNDB.getOriginalNote(ck);
                                note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
                                updateActiveNotePriority(originalNote, note.caption);
                            }
                            else
                            {
                                // Any other subtype, such as a plain message, only refreshes the
                                // chat icon on the original note.
                                ck = FFNDB.getNoteConversationKeyFromPK(footNotePrimaryKey);
                                API.updateNoteChatIcon(FFNDB.getOriginalNote(ck));
                            }
                        }

                        // Loaded conversation details decide which path is taken. With them, the
                        // conversation key is compared to the open screen; without them, the
                        // note's own fields choose the notification.
                        if (TaskConversationParcel.noteDetailsList != null)
                        {
                            if (ck == null)
                            {
                                ck = FFNDB.getNoteConversationKeyFromPK(footNotePrimaryKey);
                            }

                            // If this message pertains to the current open screen, update just their chat element
                            if (TaskConversationActivity.getCurrentlyViewingConversationKey() == ck)
                            {
                                Task.Run(() => DataManager.loadLatestConversationList(ck));
                                // Only this key is done; the keys after it, including new
                                // assignments, are still handled.
                                continue;
                            }
                            else if (footNoteSubType != null && footNoteSubType == (int)FootNoteSubType.Completed)
                            {
                                // The note is fetched here because only the due-date and priority
                                // branches loaded it.
                                if (note == null)
                                {
                                    note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
                                }
                                note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
                                Notifications.createCompletedNotification(instanceOfOurApplication, ck, note.fromUserName);
                            }
                            else
                            {
                                Notifications.createConversationReplyNotification(instanceOfOurApplication, ck);
                            }
                        }
                        else
                        {
                            if (note == null)
                            {
                                note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
                            }

                            // With no conversation screen data, the note's own subtype and
                            // conversation key choose the notification.
                            if (note.footNoteSubType == (int)FootNoteSubType.Completed)
                            {
                                Notifications.createCompletedNotification(instanceOfOurApplication, note.conversationKey, note.fromUserName);
                            }
                            else
                            {
                                Notifications.createConversationReplyNotification(instanceOfOurApplication, note.conversationKey);
                            }
                        }
                    }
                    else
                    {
                        // Keys are kept in arrival order, and one notification covers all of them.
                        newAssignmentFlag = true;
                        if (newAssignmentPkList == null)
                        {
                            newAssignmentPkList = new List<string>();
                        }

                        newAssignmentPkList.Add(footNotePrimaryKey);
                    }
                }

                // The flag is set only when the list was created, so the loop below never sees a
                // null list.
                if (newAssignmentFlag)
                {
                    foreach (var fnpk in newAssignmentPkList)
                    {
                        // Uses the same UTC tick count for the time step, so each new assignment
                        // counts as having its latest message now.
                        FFNDB.updateActiveNoteLastMessageTime(DateTime.UtcNow.Ticks, fnpk);
                    }

                        // Reloads the pending data before the badge and notification, so they
                        // reflect the new assignments.
                        DataManager.LoadMyPendingData();

                        Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(Android.App.Application.Context);

                    Notifications.createAssignmentNotification(instanceOfOurApplication, newAssignmentPkList);
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
