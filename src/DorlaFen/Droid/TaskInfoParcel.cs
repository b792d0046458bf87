/*
 * Holds, in static fields, the task, a view, an activity and the recipients' statuses that
 * TaskInfoActivity reads. taskInfoParcelFactory sets all four together and must be called before
 * that activity starts. Each call replaces the previous values.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Hands a task and its recipients' statuses to TaskInfoActivity through static fields.
    /// </summary>
    public class TaskInfoParcel
    {
        public static Note note;
        public static View view;
        public static Activity context;
        public static List<UserStatus> userStatusList;

        private TaskInfoParcel() { }

        public static void taskInfoParcelFactory(Note note, View view, Activity context, List<UserStatus> userStatusList)
        {
            TaskInfoParcel.note = note;
            TaskInfoParcel.view = view;
            TaskInfoParcel.context = context;
            TaskInfoParcel.userStatusList = userStatusList;
        }
    }
}
