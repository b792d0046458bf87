/*
 * Handles Android's download-complete broadcast. When the finished download's id equals the
 * reference id stored on ConnectionChangeService, it calls ResendNote on a new
 * TaskResendNoteAlarm.
 */
using System;
using Android.App;
using Android.Content;

namespace DorlaFen.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { DownloadManager.ActionDownloadComplete }, Categories = new[] { "taskmessenger.downloadmanagerdownloadcomplete" })]
    public class DownloadManagerReciver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == DownloadManager.ActionDownloadComplete)
            {
                try
                {
                    // A broadcast without the id extra reads as 0, and any exception from the
                    // check or the resend is discarded.
                    if (intent.GetLongExtra(DownloadManager.ExtraDownloadId, 0) == ConnectionChangeService.connectivityChangeDownloadManagerReferenceID)
                    {
                        TaskResendNoteAlarm taskResendNoteAlarm = new TaskResendNoteAlarm();
                        taskResendNoteAlarm.ResendNote();
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
    }
}
