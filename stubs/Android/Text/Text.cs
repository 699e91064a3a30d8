// Stand-in for Android.Text (text watcher event args, IEditable, SpannableString) and Android.Text.Method (Mono.Android).
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    // The text after a change, as a watcher sees it.
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly string text;

        public Editable(string text)
        {
            this.text = text;
        }

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public override string ToString() => text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string text;

        public SpannableString(string source)
        {
            text = source ?? "";
        }

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public override string ToString() => text;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    // Links in the text can be followed (the phone program has no links to tap).
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
