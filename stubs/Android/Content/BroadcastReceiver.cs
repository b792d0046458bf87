// Stand-in for Mono.Android's Android.Content.BroadcastReceiver and [BroadcastReceiver].
using System;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
        public bool IsOrderedBroadcast => false;
        /// <summary>
        /// Finish on this result does nothing; on Android it ends a broadcast that GoAsync kept
        /// alive.
        /// </summary>
        public BroadcastReceiver.PendingResult GoAsync() => new PendingResult();
        public class PendingResult : Java.Lang.Object { public void Finish() { } }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public bool DirectBootAware { get; set; }
        public string Icon { get; set; }
    }
}
