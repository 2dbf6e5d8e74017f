// Stands in for Xamarin.Forms.Platform.Android's alert and action-sheet popups: each is recorded and answered as the user would, with the answer a test queued.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Dialog
    {
        readonly AlertArguments _alert;
        readonly ActionSheetArguments _sheet;

        internal Dialog(AlertArguments a) { _alert = a; Title = a.Title; Message = a.Message; Accept = a.Accept; Cancel = a.Cancel; Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(); }
        internal Dialog(ActionSheetArguments a) { _sheet = a; Title = a.Title; Cancel = a.Cancel; Destruction = a.Destruction; Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(b => b != null).ToList(); }

        public bool IsAlert => _alert != null;
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool IsOpen { get; private set; } = true;
        public string Answer { get; private set; }

        // The user taps a button (for an alert, true = Accept, false = Cancel).
        public void Tap(string button)
        {
            if (!IsOpen) throw new InvalidOperationException("The dialog is closed.");
            if (!Buttons.Contains(button)) throw new ArgumentException($"'{Title}' has no button '{button}' ({string.Join(", ", Buttons)}).");
            IsOpen = false;
            Answer = button;
            if (_alert != null) _alert.SetResult(button == Accept && Accept != null);
            else _sheet.SetResult(button);
        }

        public void Tap(bool accept) => Tap(accept ? Accept ?? Cancel : Cancel ?? Accept);

        public override string ToString() =>
            (IsAlert ? "Alert" : "ActionSheet") + $" \"{Title}\"" + (Message != null ? $": {Message}" : "") + " [" + string.Join(" | ", Buttons) + "]";
    }

    public static class Dialogs
    {
        static readonly Queue<object> s_answers = new Queue<object>();
        static bool s_subscribed;

        public static List<Dialog> Shown { get; } = new List<Dialog>();
        public static IReadOnlyList<Dialog> Open { get { lock (Shown) return Shown.Where(d => d.IsOpen).ToList(); } }
        public static event Action<Dialog> Opened;

        // Queues how the user will answer the next dialogs: a button text, or true/false for accept/cancel.
        public static void Answer(string button) { lock (s_answers) s_answers.Enqueue(button); }
        public static void Answer(bool accept) { lock (s_answers) s_answers.Enqueue(accept); }

        internal static void Subscribe()
        {
            if (s_subscribed) return;
            s_subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Dialogs), Page.AlertSignalName, (page, args) => Show(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Dialogs), Page.ActionSheetSignalName, (page, args) => Show(new Dialog(args)));
        }

        static void Show(Dialog dialog)
        {
            lock (Shown) Shown.Add(dialog);
            Opened?.Invoke(dialog);
            object answer = null;
            lock (s_answers) if (s_answers.Count > 0) answer = s_answers.Dequeue();
            try
            {
                if (answer is bool b) dialog.Tap(b);
                else if (answer is string s) dialog.Tap(s);
            }
            catch (ArgumentException e) { Console.WriteLine("Dialog left open: " + e.Message); }
        }

        internal static void Reset()
        {
            lock (Shown) Shown.Clear();
            lock (s_answers) s_answers.Clear();
        }
    }
}
