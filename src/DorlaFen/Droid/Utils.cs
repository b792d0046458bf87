using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// App-wide state and helpers shared by the screens, lists and receivers.
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// The signed-in user from the local database when Utils is first used, null when nobody is
        /// signed in; login, DataManager and logout set it later.
        /// </summary>
        public static CurrentUser currentUser = FFNDB.getUser();
        public static List<TaskCategoriesDetails> taskCategoriesList = new List<TaskCategoriesDetails>();
        public static int selectedTaskcategory = 0;

        /// <summary>
        /// Same values as FFNHRLayer.FootNoteFileType, compared with Note.footNoteFileType.
        /// </summary>
        public enum FootNoteFileType { Text, Image, Audio, Video };
        public const int TYPE_TEXT = (int)FootNoteFileType.Text;
        public const int TAKEN_PICTURE = (int)FootNoteFileType.Image;
        public const int TYPE_AUDIO = (int)FootNoteFileType.Audio;
        public const int TAKEN_VIDEO = (int)FootNoteFileType.Video;

        public const int captionLength = 90;
        /// <summary>
        /// Posts younger than this many minutes show elapsed text ("5 mins ago") instead of a date.
        /// </summary>
        public static readonly int justNowET = 60;
        public static readonly string timeFormat = "h:mm tt";
        public static readonly CultureInfo dateTimeCultureInfo = CultureInfo.InvariantCulture;
        public static readonly int rollupAdapterFadeDuration = 1000;
        public static readonly float rollupAdapterDecelerateInterpolator = 1.5f;
        public static readonly int mainUIActivityDelay = 250;
        public static readonly string[] TaskRecipientIconColors = { "#F44336", "#E91E63", "#9C27B0", "#3F51B5", "#2196F3", "#009688", "#4CAF50", "#FF9800", "#795548", "#607D8B" };

        /// <summary>
        /// Note text size in sp, changed with the volume keys between 12 and 30.
        /// </summary>
        static float noteTextSize = 16;

        public static void sortTaskCategories(List<TaskCategoriesDetails> taskCategories)
        {
            // "No Category" stays first: the pickers treat row 0 as it.
            string noCategory = Application.Context.Resources.GetString(Resource.String.label_no_task_category);
            Func<TaskCategoriesDetails, bool> isNoCategory = c => string.Equals(c.categoryName, noCategory, StringComparison.OrdinalIgnoreCase);
            taskCategories.Sort((a, b) => isNoCategory(a) != isNoCategory(b) ? (isNoCategory(a) ? -1 : 1) : string.Compare(a.categoryName, b.categoryName, StringComparison.OrdinalIgnoreCase));
        }

        public static int pxFromDP(int dp)
        {
            return (int)(dp * Application.Context.Resources.DisplayMetrics.Density + 0.5f);
        }

        public static int getStatusBarHeight()
        {
            int resourceId = Application.Context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            return resourceId > 0 ? Application.Context.Resources.GetDimensionPixelSize(resourceId) : 0;
        }

        public static void hideKeyboard(IBinder windowToken)
        {
            ((InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
        }

        public static void showKeyboard(View view)
        {
            ((InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(view, ShowFlags.Implicit);
        }

        /// <summary>
        /// An OK-only message box; a null title shows none.
        /// </summary>
        public static void generalMessageDialog(Context context, string message, string title)
        {
            showMessageDialog(new AlertDialog.Builder(context).SetMessage(message), title);
        }

        public static void generalMessageDialog(Context context, ISpanned message, string title)
        {
            showMessageDialog(new AlertDialog.Builder(context).SetMessage(message), title);
        }

        static void showMessageDialog(AlertDialog.Builder builder, string title)
        {
            if (title != null)
                builder.SetTitle(title);
            builder.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
            builder.Show();
        }

        /// <summary>
        /// After a priority change while the lists are sorted by priority, asks whether to sort
        /// again now.
        /// </summary>
        public static void askResortTasks(Context context)
        {
            new AlertDialog.Builder(context)
                .SetTitle("TaskMessenger")
                .SetMessage("The task priority has changed. Sort the task lists again now?")
                .SetPositiveButton("Yes", (sender, args) =>
                {
                    DataManager.sortAll();
                    MyPagerAdapterDRADERIO.redrawTheVisibleView();
                })
                .SetNegativeButton("No", (EventHandler<DialogClickEventArgs>)null)
                .Show();
        }

        public static bool isTablet(Context context)
        {
            return (context.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge;
        }

        public static void setTextSize(TextView textView)
        {
            textView.SetTextSize(ComplexUnitType.Sp, noteTextSize);
        }

        /// <summary>
        /// Volume up and down make the note text larger or smaller; true when the key was one of
        /// them.
        /// </summary>
        public static bool processKeyEvent(Keycode keycode)
        {
            if (keycode == Keycode.VolumeUp)
                noteTextSize = Math.Min(30, noteTextSize + 2);
            else if (keycode == Keycode.VolumeDown)
                noteTextSize = Math.Max(12, noteTextSize - 2);
            else
                return false;
            return true;
        }

        public static string truncateText(string text, int maxLength)
        {
            if (text == null)
                return string.Empty;
            return text.Length > maxLength ? text.Substring(0, maxLength) + "..." : text;
        }

        public static string readTextFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Where a note's attachment is kept on this device (it may not be downloaded yet).
        /// </summary>
        public static string GetFileDataSource(Note note)
        {
            return API.noteFilePath + note.fileNameFull;
        }

        public static void SetMediaPlayerDataSource(Note note, MediaPlayer mediaPlayer)
        {
            mediaPlayer.SetDataSource(GetFileDataSource(note));
        }

        public static void SetVideoPlayerDataSource(Note note, VideoView videoView)
        {
            videoView.SetVideoPath(GetFileDataSource(note));
        }

        public static Bitmap decodeBitmapFileDescriptor(string path)
        {
            return decodeBitmapFileDescriptor(path, Bitmap.Config.Rgb565);
        }

        public static Bitmap decodeBitmapFileDescriptor(string path, Bitmap.Config config)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InPreferredConfig = config;
            options.InPurgeable = true;
            options.InInputShareable = true;
            using (Java.IO.FileInputStream stream = new Java.IO.FileInputStream(path))
            {
                return BitmapFactory.DecodeFileDescriptor(stream.FD, null, options);
            }
        }

        /// <summary>
        /// The file behind a file:// uri; null for any other uri, whose content callers then copy
        /// through the content resolver.
        /// </summary>
        public static string GetPathToImage(Context context, Android.Net.Uri uri)
        {
            return uri != null && uri.Scheme == "file" ? uri.Path : null;
        }

        public static PowerManager.WakeLock acquireWakeLock(PowerManager.WakeLock wakeLock)
        {
            if (wakeLock == null)
                wakeLock = ((PowerManager)Application.Context.GetSystemService(Context.PowerService)).NewWakeLock(WakeLockFlags.Partial, "TaskMessenger");
            if (!wakeLock.IsHeld)
                wakeLock.Acquire();
            return wakeLock;
        }

        public static PowerManager.WakeLock releaseWakeLock(PowerManager.WakeLock wakeLock)
        {
            if (wakeLock != null && wakeLock.IsHeld)
                wakeLock.Release();
            return null;
        }

        /// <summary>
        /// A new file name in the note folder, with the extension of its type.
        /// </summary>
        public static string generateRandomNoteFilename(FFNHRLayer.FootNoteFileType fileType)
        {
            string[] prefixes = { "text_", "photo_", "audio_", "video_" };
            string[] extensions = { ".txt", ".jpg", ".3gp", ".mp4" };
            return API.getNotePath() + prefixes[(int)fileType] + Guid.NewGuid().ToString("N") + extensions[(int)fileType];
        }

        /// <summary>
        /// A prepared (not started) voice recorder writing to filePath, stopping itself after
        /// maxDurationMs.
        /// </summary>
        public static MediaRecorder setupAudioRecorder(string filePath, int maxDurationMs)
        {
            MediaRecorder audioRecorder = new MediaRecorder();
            audioRecorder.SetAudioSource(AudioSource.Mic);
            audioRecorder.SetOutputFormat(OutputFormat.ThreeGpp);
            audioRecorder.SetAudioEncoder(AudioEncoder.AmrNb);
            audioRecorder.SetOutputFile(filePath);
            audioRecorder.SetMaxDuration(maxDurationMs);
            audioRecorder.Prepare();
            return audioRecorder;
        }

        /// <summary>
        /// A calendar at the same instant; an Unspecified date is taken as local time.
        /// </summary>
        public static Java.Util.Calendar ConvertToCalendar(DateTime dateTime)
        {
            Java.Util.Calendar calendar = Java.Util.Calendar.Instance;
            calendar.TimeInMillis = new DateTimeOffset(dateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dateTime, DateTimeKind.Local) : dateTime).ToUnixTimeMilliseconds();
            return calendar;
        }

        /// <summary>
        /// Today, Tomorrow or Yesterday, else the day and date (with the year when not this year).
        /// isUtc: the date may be UTC and is shown in local time unless its Kind is already Local.
        /// </summary>
        public static string getCustomFormattedDueDate(DateTime dueDate, bool isUtc)
        {
            DateTime date = toLocalDate(dueDate, isUtc);
            int days = (date - DateTime.Now.Date).Days;
            if (days == 0) return "Today";
            if (days == 1) return "Tomorrow";
            if (days == -1) return "Yesterday";
            return date.ToString(date.Year == DateTime.Now.Year ? "ddd, MMM d" : "ddd, MMM d, yyyy", dateTimeCultureInfo);
        }

        /// <summary>
        /// Today or Yesterday, else the date (with the year when not this year).
        /// </summary>
        public static string getCustomFormattedDate(DateTime postedDate, bool isUtc)
        {
            DateTime date = toLocalDate(postedDate, isUtc);
            int days = (date - DateTime.Now.Date).Days;
            if (days == 0) return "Today";
            if (days == -1) return "Yesterday";
            return date.ToString(date.Year == DateTime.Now.Year ? "MMM d" : "MMM d, yyyy", dateTimeCultureInfo);
        }

        static DateTime toLocalDate(DateTime date, bool isUtc)
        {
            return (isUtc && date.Kind != DateTimeKind.Local ? date.ToLocalTime() : date).Date;
        }

        /// <summary>
        /// Elapsed time since a post, both times in UTC: "Just now" under a minute, else minutes.
        /// </summary>
        public static string getNoteET(DateTime posted, DateTime utcNow)
        {
            int minutes = (int)(utcNow - posted).TotalMinutes;
            if (minutes < 1) return "Just now";
            return minutes == 1 ? "1 min ago" : minutes + " mins ago";
        }

        public static string getNoteAuthorName(Note note)
        {
            return string.IsNullOrEmpty(note.fromUserName) ? FFNDB.getOriginalNote(note.conversationKey)?.fromUserName ?? string.Empty : note.fromUserName;
        }

        /// <summary>
        /// Replaces each passing status (Viewing, Accepting, Pausing ...) with the status it is
        /// on its way to, and an unconfirmed delivery with a delivery, so one recipient is never
        /// reported in two states.
        /// </summary>
        public static void normalizeStatusValues(List<UserStatus> userStatusList)
        {
            foreach (UserStatus userStatus in userStatusList)
            {
                switch ((StatusTypes)userStatus.status)
                {
                    case StatusTypes.WaitingDeliveredUnconfirmed: userStatus.status = (int)StatusTypes.WaitingDelivered; break;
                    case StatusTypes.Viewing: userStatus.status = (int)StatusTypes.Viewed; break;
                    case StatusTypes.Accepting: userStatus.status = (int)StatusTypes.Accepted; break;
                    case StatusTypes.Rejecting: userStatus.status = (int)StatusTypes.Rejected; break;
                    case StatusTypes.Terminating: userStatus.status = (int)StatusTypes.Terminated; break;
                    case StatusTypes.OptingOut: userStatus.status = (int)StatusTypes.OptedOut; break;
                    case StatusTypes.Completing: userStatus.status = (int)StatusTypes.Completed; break;
                    case StatusTypes.Resetting:
                    case StatusTypes.managingRejected: userStatus.status = (int)StatusTypes.Reset; break;
                    case StatusTypes.Pausing: userStatus.status = (int)StatusTypes.Paused; break;
                    case StatusTypes.Blocking: userStatus.status = (int)StatusTypes.Blocked; break;
                }
            }
        }

        /// <summary>
        /// The recipients' statuses as last stored on this device (the author keeps them with the active note).
        /// </summary>
        public static List<UserStatus> getDeliveryStatusLocal(Note note)
        {
            if (note.userPrimaryKey == FFNDB.getUserPrimaryKey())
                return FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey);
            return FFNDB.getParticipantDeliveryStatuseForNote(note.footNotePrimaryKey);
        }

        /// <summary>
        /// The stored statuses of an assigned task for its row: invitees without an account
        /// added, the current user left out unless taking part, passing statuses normalized.
        /// </summary>
        public static List<UserStatus> getProcessedUserStatusList(Note note, Activity activity)
        {
            List<UserStatus> userStatusList = getDeliveryStatusLocal(note);
            API.addParticipatingNonUsersToStatusList(note.conversationKey, userStatusList);
            if (!FFNDB.isParticipatingSender(note.footNotePrimaryKey))
                userStatusList.RemoveAll(us => currentUser != null && currentUser.userName.Equals(us.userName));
            normalizeStatusValues(userStatusList);
            processNonUserUserStatuses(userStatusList);
            return userStatusList;
        }

        /// <summary>
        /// The first recipient with a name (else the first email), HTML-encoded.
        /// </summary>
        public static string getStatusListEntryWithAName(List<UserStatus> userStatusList)
        {
            UserStatus named = userStatusList.Find(us => !string.IsNullOrEmpty(us.name)) ?? userStatusList[0];
            return System.Net.WebUtility.HtmlEncode(string.IsNullOrEmpty(named.name) ? named.userName ?? string.Empty : named.name);
        }

        /// <summary>
        /// Invitees without an account (no user key) cannot be reached until they register, so
        /// they show as queued.
        /// </summary>
        public static void processNonUserUserStatuses(List<UserStatus> userStatusList)
        {
            foreach (UserStatus userStatus in userStatusList)
            {
                if (userStatus.draderioUserFK == 0)
                    userStatus.status = (int)StatusTypes.WaitingSending;
            }
        }
    }
}
