// Stand-in for Mono.Android Android.App Dialog, AlertDialog (+Builder), ProgressDialog: dialogs register with Android.Stub.Screen while shown.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Stub;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool created;
        IDialogInterfaceOnDismissListener dismissListener;
        IDialogInterfaceOnCancelListener cancelListener;

        public Dialog(Context context) : this(context, 0) { }
        public Dialog(Context context, int themeResId) { Context = context; ThemeResId = themeResId; Window = new Window(context); }
        public Context Context { get; }
        public int ThemeResId { get; }
        public Window Window { get; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
        // Shown from Show until Dismiss (Hide keeps it shown but not visible, as on Android).
        public bool IsShowing { get; private set; }
        internal bool Hidden { get; private set; }
        public bool Cancelable { get; private set; } = true;
        internal string TitleText { get; private set; }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);
        public void SetContentView(View view) => Window.SetContentView(view);
        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual void SetTitle(string title) => TitleText = title;
        public virtual void SetTitle(int titleId) => TitleText = Context.Resources.GetString(titleId);
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored here; Android cancels a dialog with this set when the user touches outside its
        /// window.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        public virtual void Show()
        {
            if (IsShowing) { if (Hidden) { Hidden = false; Screen.Add(this); } return; }
            if (!created) { created = true; OnCreate(null); }
            IsShowing = true;
            Hidden = false;
            OnStart();
            Screen.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Hide()
        {
            if (!IsShowing || Hidden) return;
            Hidden = true;
            Screen.Remove(this);
        }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Hidden = false;
            Screen.Remove(this);
            OnStop();
            // The dismiss event and listener run at once here, while Android posts its dismiss
            // message to the main thread.
            DismissEvent?.Invoke(this, EventArgs.Empty);
            dismissListener?.OnDismiss(this);
        }
        public virtual void Cancel()
        {
            if (!IsShowing) return;
            // Cancel callbacks also run at once here, where Android posts them as a message before
            // dismissing.
            CancelEvent?.Invoke(this, EventArgs.Empty);
            cancelListener?.OnCancel(this);
            Dismiss();
        }
        // The back key cancels a cancelable dialog.
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
    }

    public class AlertDialog : Dialog
    {
        internal sealed class ButtonSpec
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Handler;
        }

        readonly Dictionary<int, ButtonSpec> specs = new Dictionary<int, ButtonSpec>();
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        View customView;
        TextView messageView;
        string message;

        protected AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        internal string Message => message;
        internal View CustomView => customView;
        internal IEnumerable<KeyValuePair<int, Button>> Buttons => buttons;

        public void SetMessage(string message) { this.message = message; if (messageView != null) messageView.Text = message; }
        public void SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
        public void SetView(View view) => customView = view;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => specs[whichButton] = new ButtonSpec { Text = text, Handler = handler };
        internal void SetButtonSpec(int which, string text, EventHandler<DialogClickEventArgs> handler) => specs[which] = new ButtonSpec { Text = text, Handler = handler };

        // Like Android's AlertController: the buttons exist once the dialog has been shown.
        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (message != null) { messageView = new TextView(Context) { Text = message }; root.AddView(messageView); }
            for (int i = 0; Items != null && i < Items.Length; i++)
            {
                var index = i;
                var item = new TextView(Context) { Text = Items[i] };
                item.Click += (s, e) => ItemChosen(index);
                root.AddView(item);
            }
            if (customView != null) { if (customView.Parent is ViewGroup p) p.RemoveView(customView); root.AddView(customView); }
            foreach (var which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
            {
                if (!specs.TryGetValue(which, out var spec) || spec.Text == null) continue;
                var w = which;
                var button = new DialogButton(Context, () => ButtonPressed(w)) { Text = spec.Text, Id = 16908313 - 1 - w };
                buttons[which] = button;
                root.AddView(button);
            }
            Window.SetContentView(root);
        }

        // A dialog button calls its builder handler and closes the dialog, unless the app put its own Click on it.
        internal void ButtonPressed(int which)
        {
            specs.TryGetValue(which, out var spec);
            spec?.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
        internal void ItemChosen(int index)
        {
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
        }

        sealed class DialogButton : Button
        {
            readonly Action defaultAction;
            public DialogButton(Context context, Action defaultAction) : base(context) { this.defaultAction = defaultAction; }
            public override bool PerformClick()
            {
                if (HasOnClickListeners) return base.PerformClick();
                defaultAction();
                return true;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();
            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId) { Context = context; ThemeResId = themeResId; }
            public Context Context { get; }
            int ThemeResId { get; }
            Builder Step(Action<AlertDialog> step) { steps.Add(step); return this; }
            string S(int resId) => Context.Resources.GetString(resId);

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(int titleId) => SetTitle(S(titleId));
            public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
            public Builder SetMessage(int messageId) => SetMessage(S(messageId));
            public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetView(View view) => Step(d => d.SetView(view));
            public Builder SetView(int layoutResId) => Step(d => d.SetView(LayoutInflater.From(Context).Inflate(layoutResId, null)));
            /// <summary>
            /// The icon is dropped here; Android shows it beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButtonSpec((int)DialogButtonType.Positive, text, handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButtonSpec((int)DialogButtonType.Negative, text, handler));
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButtonSpec((int)DialogButtonType.Neutral, text, handler));
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(S(textId), handler);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => { d.Items = items; d.ItemsHandler = handler; });
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Step(d => d.SetOnDismissListener(listener));
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => Step(d => d.SetOnCancelListener(listener));

            public AlertDialog Create()
            {
                var d = new AlertDialog(Context, ThemeResId);
                foreach (var s in steps) s(d);
                return d;
            }
            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public ProgressDialog(Context context, int theme) : base(context, theme) { }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        /// <summary>
        /// The style is ignored here; Android shows either a spinner or a horizontal bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public static ProgressDialog Show(Context context, string title, string message)
        {
            // The dialog stays cancelable here, while Android's three-argument Show makes it
            // non-cancelable.
            var d = new ProgressDialog(context) { Indeterminate = true };
            d.SetTitle(title);
            d.SetMessage(message);
            d.Show();
            return d;
        }
    }
}
