/*
 * Feeds a conversation's ListView straight from DataManager. The count, each note and each note's
 * direction are fetched again on every call, so the adapter keeps no copy and shows whatever
 * DataManager's conversation list holds when Android asks. Recycled rows get their tag position
 * updated on each bind, so the click handlers attached on a row's first bind act on the note that
 * row shows now. A timer, running between startUpdateTimer and stopUpdateTimer, only triggers
 * redraws.
 */
using System;
using System.IO;
using System.Timers;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Rows of a conversation from DataManager's conversation list, in posting order, so item 0 is the original
    /// note. Inbound and outbound notes use their own row layouts. Audio rows play through the sound icon, picture
    /// and video rows open through taskPictureLayout; both call back into the activity.
    /// </summary>
    public class TaskConversationAdapter : BaseAdapter<Note>
    {
        private TaskConversationActivity context;
        /// <summary>
        /// Null whenever no timer runs; startUpdateTimer and stopUpdateTimer test it to create or
        /// drop the single timer.
        /// </summary>
        private System.Timers.Timer listViewUpdatetimer = null;

        public TaskConversationAdapter(TaskConversationActivity context, ListView listView) : base()
        {
            this.context = context;
        }

        public void stopUpdateTimer()
        {
            // Stopped, closed and set to null, so a later startUpdateTimer can create a new one.
            if (listViewUpdatetimer != null)
            {
                listViewUpdatetimer.Stop();
                listViewUpdatetimer.Close();
                listViewUpdatetimer = null;
            }
        }

        /// <summary>
        /// Redraws once a minute so the post times stay current.
        /// </summary>
        public void startUpdateTimer()
        {
            // Calling this while a timer already runs does nothing, so no second Elapsed handler
            // is added.
            if (listViewUpdatetimer == null)
            {
                listViewUpdatetimer = new System.Timers.Timer(60000);
                listViewUpdatetimer.Elapsed += timeElapsed;
                listViewUpdatetimer.Start();
            }
        }

        void timeElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, and the list may only be
            // redrawn on the UI thread.
            context.RunOnUiThread(() =>
            {
                NotifyDataSetChanged();
            });
        }

        public override Note this[int position]
        {
            get { return DataManager.getTaskConversationNoteDetail(position).note; }
        }

        public override int Count
        {
            get { return DataManager.getTaskConversationDataCount(); }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int ViewTypeCount
        {
            // Android requires GetItemViewType to return values from 0 to ViewTypeCount minus 1,
            // so the two NoteDirection values have to cast to 0 and 1.
            get { return 2; }
        }

        public override int GetItemViewType(int position)
        {
            return (int)DataManager.getTaskConversationNoteDetail(position).noteDirection;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NoteDetails noteDetails = DataManager.getTaskConversationNoteDetail(position);
            Note note = noteDetails.note;
            View view = convertView;
            // The view type follows the direction, so a recycled view already has the matching
            // inbound or outbound layout. A new layout is inflated only when none is given.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(noteDetails.noteDirection == NoteDirection.Inbound ? Resource.Layout.TaskConversationInboundRow : Resource.Layout.TaskConversationOutboundRow, null);
            }

            // Handlers are attached once per view and read the row's current position from the tag.
            if (view.Tag == null)
            {
                view.Tag = new ViewTagHolder(position);
            }
            else
            {
                ((ViewTagHolder)view.Tag).listItemPosition = position;
            }

            // Outbound notes are the user's own and are labelled "Me".
            view.FindViewById<TextView>(Resource.Id.conversationAuthor).Text = noteDetails.noteDirection == NoteDirection.Outbound ? "Me" : Utils.getNoteAuthorName(note);
            TextView conversationText = view.FindViewById<TextView>(Resource.Id.conversationText);
            conversationText.Text = note.caption;
            // A null or empty caption hides the text view instead of leaving a blank line.
            conversationText.Visibility = string.IsNullOrEmpty(note.caption) ? ViewStates.Gone : ViewStates.Visible;
            Utils.setTextSize(conversationText);
            // The date text is the custom date, then " @ ", then the post time converted to local
            // time in Utils.timeFormat.
            view.FindViewById<TextView>(Resource.Id.conversationDate).Text = Utils.getCustomFormattedDate(note.datePosted, true) + " @ " +
                note.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo);

            ImageView soundIcon = view.FindViewById<ImageView>(Resource.Id.image_sound_icon);
            if (note.footNoteFileType == (int)FootNoteFileType.Audio)
            {
                soundIcon.Visibility = ViewStates.Visible;
                // The tag holds the play state the activity toggles; a new row starts idle.
                if (soundIcon.Tag == null)
                {
                    soundIcon.SetImageResource(Resource.Mipmap.sound_icon_live);
                    soundIcon.Tag = "sound_icon_live";
                }
                // A recycled row keeps its handler, so one is attached only on the first bind. At
                // click time it looks up the note by the tag's current position, not by the
                // position the row was first bound to.
                if (!soundIcon.HasOnClickListeners)
                {
                    soundIcon.Click += delegate
                    {
                        context.playAudio(this[((ViewTagHolder)view.Tag).listItemPosition], view);
                    };
                }
            }
            else
            {
                // Hiding the icon leaves its tag and handler on the view for when it next shows an
                // audio row.
                soundIcon.Visibility = ViewStates.Gone;
            }

            LinearLayout taskPictureLayout = view.FindViewById<LinearLayout>(Resource.Id.taskPictureLayout);
            if (note.footNoteFileType == (int)FootNoteFileType.Picture || note.footNoteFileType == (int)FootNoteFileType.Video)
            {
                taskPictureLayout.Visibility = ViewStates.Visible;
                ImageView picture = view.FindViewById<ImageView>(Resource.Id.conversationPicture);
                // The thumbnail is drawn only when its path is set and the file exists. Otherwise
                // the pending image stands in until a later redraw finds the file.
                if (!string.IsNullOrEmpty(note.tNailPath) && File.Exists(note.tNailPath))
                {
                    picture.SetImageBitmap(Utils.decodeBitmapFileDescriptor(note.tNailPath));
                }
                else
                {
                    picture.SetImageResource(Resource.Drawable.image_pending);
                }
                if (!taskPictureLayout.HasOnClickListeners)
                {
                    // Pictures and videos share this handler; the activity decides how to open the
                    // note.
                    taskPictureLayout.Click += delegate
                    {
                        context.playReplyVideoPicture(this[((ViewTagHolder)view.Tag).listItemPosition], view);
                    };
                }
            }
            else
            {
                taskPictureLayout.Visibility = ViewStates.Gone;
            }

            return view;
        }
    }
}
