// Stands in for Prism's page dialog service (Prism.Forms, namespace Prism.Services), which no registry serves.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);

        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
    }

    public interface IActionSheetButton
    {
        bool IsCancel { get; set; }

        bool IsDestroy { get; set; }

        string Text { get; set; }

        void PressButton();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        private Action _action;

        public bool IsCancel { get; set; }

        public bool IsDestroy { get; set; }

        public string Text { get; set; }

        public void PressButton()
        {
            _action?.Invoke();
        }

        public static IActionSheetButton CreateButton(string text, Action action)
        {
            return new ActionSheetButton { Text = text, _action = action };
        }

        public static IActionSheetButton CreateButton<T>(string text, Action<T> action, T parameter)
        {
            return new ActionSheetButton { Text = text, _action = () => action(parameter) };
        }

        public static IActionSheetButton CreateCancelButton(string text, Action action = null)
        {
            return new ActionSheetButton { Text = text, IsCancel = true, _action = action };
        }

        public static IActionSheetButton CreateDestroyButton(string text, Action action = null)
        {
            return new ActionSheetButton { Text = text, IsDestroy = true, _action = action };
        }
    }

    /// <summary>Shows alerts and action sheets on the page the user sees (Page.DisplayAlert/DisplayActionSheet, answered by the platform).</summary>
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return GetShownPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return GetShownPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return GetShownPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
        }

        /// <summary>Shows the buttons' texts and runs the action of the one chosen (the cancel button's when the sheet is dismissed).</summary>
        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            // Null or all-null buttons give an empty sheet here, whereas Prism throws an
            // ArgumentException when no button is supplied.
            buttons = (buttons ?? new IActionSheetButton[0]).Where(b => b != null).ToArray();
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray();
            var chosen = await DisplayActionSheetAsync(title, cancel?.Text, destroy?.Text, others);
            var pressed = chosen == null ? cancel : buttons.FirstOrDefault(b => b.Text == chosen);
            pressed?.PressButton();
        }

        private static Page GetShownPage()
        {
            return PageUtilities.GetCurrentPage(Application.Current)
                ?? throw new InvalidOperationException("There is no page to show the dialog on.");
        }
    }
}
