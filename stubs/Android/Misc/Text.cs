// Stand-in for Mono.Android's Android.Text (Html, ISpanned, TextChangedEventArgs, InputTypes, TextUtils), Android.Text.Format and Android.Text.Method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence { }
    public interface IEditable : ICharSequence { }

    // Html: the text shown, without its markup.
    public static class Html
    {
        public static ISpanned FromHtml(string source) => new Spanned(source);
        /// <summary>
        /// The flags are ignored.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new Spanned(source);

        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;
            public Spanned(string html)
            {
                var s = Regex.Replace(html ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
                // Only <br> becomes a line break, and block tags such as <p> leave none, unlike
                // Android's FromHtml, which also keeps styling as spans.
                text = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
            }
            public char CharAt(int index) => text[index];
            public int Length() => text.Length;
            public override string ToString() => text;
            public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => text.GetEnumerator();
        }
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, TextVariationEmailAddress = 32,
        TextVariationPassword = 128, TextVariationVisiblePassword = 144, TextFlagCapSentences = 16384, TextFlagMultiLine = 131072, NumberVariationPassword = 16
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
        public enum TruncateAt { Start = 0, Middle = 1, End = 2, Marquee = 3 }
    }
}

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        // The phone's clock setting: 24-hour when the local culture's short time pattern has no AM/PM designator.
        public static bool Is24HourFormat(Android.Content.Context context) =>
            !System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
    }
}

namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object
    {
        static readonly PasswordTransformationMethod instance = new PasswordTransformationMethod();
        public static PasswordTransformationMethod Instance => instance;
    }
}
