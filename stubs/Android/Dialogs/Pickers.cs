// Stand-in for Mono.Android Android.App DatePickerDialog, TimePickerDialog, DialogFragment (and its base Android.App.Fragment).
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : this(context, 0, listener, year, monthOfYear, dayOfMonth) { }
        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context, themeResId)
        {
            this.listener = listener;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            // Fixed English labels here; Android uses the platform's localized OK and Cancel
            // strings.
            SetButtonSpec((int)DialogButtonType.Positive, "OK", (s, e) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            SetButtonSpec((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }
        public DatePicker DatePicker { get; }
        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;
        readonly TimePicker picker;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : this(context, 0, listener, hourOfDay, minute, is24HourView) { }
        public TimePickerDialog(Context context, int themeResId, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context, themeResId)
        {
            this.listener = listener;
            picker = new TimePicker(context);
            picker.SetIs24HourView(new Java.Lang.Boolean(is24HourView));
            picker.Set(hourOfDay, minute);
            picker.TimeChanged += (s, e) => OnTimeChanged(picker, e.HourOfDay, e.Minute);
            SetView(picker);
            SetButtonSpec((int)DialogButtonType.Positive, "OK", (s, e) => listener?.OnTimeSet(picker, picker.Hour, picker.Minute));
            SetButtonSpec((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }

        // Called whenever the picker's time changes (a person turning it, or UpdateTime).
        public virtual void OnTimeChanged(TimePicker view, int hourOfDay, int minute) { }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            picker.Set(hourOfDay, minuteOfHour);
            OnTimeChanged(picker, hourOfDay, minuteOfHour);
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    // Android.App.Fragment: the framework fragment, here only the base of DialogFragment.
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;
        public Android.Content.Res.Resources Resources => Activity?.Resources;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, 0);
        public virtual void OnDismiss(IDialogInterface dialog) { }
        public virtual void OnCancel(IDialogInterface dialog) { }

        // Adds the fragment to the activity and shows the dialog it makes; its dismissal comes back to OnDismiss.
        public void Show(FragmentManager manager, string tag)
        {
            // Runs the lifecycle and shows the dialog before returning; Android's Show only
            // commits a fragment transaction, which is carried out later on the main thread.
            FragmentManager = manager;
            Activity = manager.Activity;
            Tag = tag;
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnDismissListener(this);
            Dialog.SetOnCancelListener(this);
            OnStart();
            Dialog.Show();
        }
        public void Dismiss() => Dialog?.Dismiss();
        public void DismissAllowingStateLoss() => Dismiss();
    }
}
