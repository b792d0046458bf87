// Stand-in for AndroidHUD (AndHUD by Redth): the progress/status HUD, kept as state that Android.Stub.Screen shows and answers.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear = 2, Black = 3 }

    public class AndHUD
    {
        static readonly AndHUD shared = new AndHUD();
        public static AndHUD Shared => shared;

        readonly object sync = new object();
        int generation;

        // What is up: null when no HUD is shown.
        internal string CurrentStatus { get; private set; }
        internal int CurrentProgress { get; private set; } = -1;
        internal int CurrentImage { get; private set; }
        internal bool IsShowing { get; private set; }
        internal Action ClickCallback { get; private set; }
        internal Action CancelCallback { get; private set; }

        /// <summary>
        /// Show ignores context, maskType, centered, prepareDialogCallback and dialogShownCallback,
        /// whereas AndHUD builds a real dialog styled by the mask and placement and passes it to
        /// those callbacks; here no dialog exists, so neither dialog callback is ever called.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null,
            Action clickCallback = null, bool centered = true, Action cancelCallback = null, Action<Dialog> prepareDialogCallback = null, Action<Dialog> dialogShownCallback = null)
            => Put(status, progress, 0, timeout, clickCallback, cancelCallback);

        /// <summary>
        /// ShowSuccess, ShowError and their WithStatus forms record image 0 like a plain Show,
        /// whereas AndHUD shows its own success or error image beside the status.
        /// </summary>
        public void ShowSuccess(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, 0, timeout, clickCallback, cancelCallback);

        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, 0, timeout, clickCallback, cancelCallback);

        public void ShowSuccessWithStatus(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, 0, timeout, clickCallback, cancelCallback);

        public void ShowErrorWithStatus(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, 0, timeout, clickCallback, cancelCallback);

        public void ShowImage(Context context, int drawableResourceId, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, drawableResourceId, timeout, clickCallback, cancelCallback);

        public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, bool centered = true, Action clickCallback = null, Action cancelCallback = null)
            => Put(status, -1, 0, timeout, clickCallback, cancelCallback);

        public void Dismiss(Context context = null)
        {
            lock (sync)
            {
                generation++;
                IsShowing = false;
                CurrentStatus = null;
                CurrentProgress = -1;
                CurrentImage = 0;
                ClickCallback = null;
                CancelCallback = null;
            }
        }

        void Put(string status, int progress, int image, TimeSpan? timeout, Action click, Action cancel)
        {
            int g;
            lock (sync)
            {
                g = ++generation;
                IsShowing = true;
                CurrentStatus = status;
                CurrentProgress = progress;
                CurrentImage = image;
                ClickCallback = click;
                CancelCallback = cancel;
            }
            // A timeout takes this HUD down unless another has replaced it meanwhile.
            if (timeout != null)
                Task.Delay(timeout.Value).ContinueWith(_ => Android.Stub.Host.Post(() => { lock (sync) if (g != generation) return; Dismiss(); }));
        }

        // A tap on the HUD runs its click callback; the back key runs its cancel callback and takes it down.
        internal bool Tap()
        {
            var click = ClickCallback;
            if (!IsShowing || click == null) return false;
            click();
            return true;
        }
        internal bool Cancel()
        {
            var cancel = CancelCallback;
            if (!IsShowing || cancel == null) return false;
            Dismiss();
            cancel();
            return true;
        }
    }
}
