// Stands in for Xamarin.Forms.Platform.Android's alert and action-sheet popups: each is recorded and stays open until a test answers it as the user would (Dialog.Tap).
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

        internal Dialog(AlertArguments a) { _alert = a; Title = a.Title; Message = a.Message; Accept = a.Accept; Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(); }
        internal Dialog(ActionSheetArguments a) { _sheet = a; Title = a.Title; Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(b => b != null).ToList(); }

        public bool IsAlert => _alert != null;
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool IsOpen { get; private set; } = true;

        // The user taps a button.
        public void Tap(string button)
        {
            if (!IsOpen) throw new InvalidOperationException("The dialog is closed.");
            if (!Buttons.Contains(button)) throw new ArgumentException($"'{Title}' has no button '{button}' ({string.Join(", ", Buttons)}).");
            // On Android a dismissed popup (back press) also completes its request, but here only
            // Tap closes a dialog.
            IsOpen = false;
            if (_alert != null) _alert.SetResult(button == Accept && Accept != null);
            else _sheet.SetResult(button);
        }

        public override string ToString() =>
            (IsAlert ? "Alert" : "ActionSheet") + $" \"{Title}\"" + (Message != null ? $": {Message}" : "") + " [" + string.Join(" | ", Buttons) + "]";
    }

    public static class Dialogs
    {
        static bool s_subscribed;

        public static List<Dialog> Shown { get; } = new List<Dialog>();
        public static IReadOnlyList<Dialog> Open { get { lock (Shown) return Shown.Where(d => d.IsOpen).ToList(); } }
        public static event Action<Dialog> Opened;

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
        }

        internal static void Reset()
        {
            lock (Shown) Shown.Clear();
        }
    }
}
