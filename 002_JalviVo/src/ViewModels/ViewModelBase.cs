/*
 * Base view model that keeps Prism's navigation, dialog and device services for subclasses and
 * implements Prism's activity, navigation, lifecycle and confirmation interfaces with empty
 * virtual hooks to override. Navigation is allowed by default, and the synchronous CanNavigate
 * also feeds the asynchronous check. It also provides a command that focuses a given element and a
 * helper that converts Persian digits in a string.
 */
using System;
using System.Threading.Tasks;
using JalviVo.Helpers;
using MvvmHelpers;
using Newtonsoft.Json;
using Prism;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    public class ViewModelBase : BaseViewModel, IActiveAware, INavigationAware, IDestructible, IConfirmNavigation,
        IConfirmNavigationAsync, IApplicationLifecycleAware, IPageLifecycleAware
    {
        /// <summary>
        /// Protected properties named like fields; subclasses call these services directly.
        /// </summary>
        protected IPageDialogService _pageDialogService { get; }
        protected IDeviceService _deviceService { get; }
        protected INavigationService _navigationService { get; }

        public ViewModelBase(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService)
        {
            _pageDialogService = pageDialogService;
            _deviceService = deviceService;
            _navigationService = navigationService;
        }

        private bool _isActive;

        /// <summary>
        /// JsonIgnore keeps this flag out of Newtonsoft JSON serialization of the view model.
        /// </summary>
        [JsonIgnore]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Equal values return early, so the event and hooks fire only on a real change.
                if (_isActive == value)
                    return;

                _isActive = value;
                OnIsActiveChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsActiveChanged;

        private void OnIsActiveChanged()
        {
            // The event is raised first, then OnIsActive or OnIsNotActive runs according to the
            // new value.
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive)
                OnIsActive();
            else
                OnIsNotActive();
        }

        protected virtual void OnIsActive()
        {
        }

        protected virtual void OnIsNotActive()
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Returns true, so navigation away always proceeds unless a subclass overrides this.
        /// </summary>
        public virtual bool CanNavigate(INavigationParameters parameters)
        {
            return true;
        }

        public virtual Task<bool> CanNavigateAsync(INavigationParameters parameters)
        {
            // Wraps CanNavigate, so overriding only the synchronous check changes both.
            return Task.FromResult(CanNavigate(parameters));
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnSleep()
        {
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        private DelegateCommand<VisualElement> _focusOnNextFieldCommand;

        [JsonIgnore]
        public DelegateCommand<VisualElement> FocusOnNextFieldCommand =>
            _focusOnNextFieldCommand ?? (_focusOnNextFieldCommand =
                new DelegateCommand<VisualElement>(
                    ExecuteFocusOnNextFieldCommand));

        /// <summary>
        /// Focuses whatever element is passed as the command parameter, e.g. the next entry field.
        /// </summary>
        private void ExecuteFocusOnNextFieldCommand(VisualElement visualElement)
        {
            visualElement.Focus();
        }

        protected void ConvertToEnglishNumbers(ref string input)
        {
            // Null, empty or whitespace input is left as is; anything else is replaced by the
            // result of ConvertPersianNumbersToEnglish.
            if (string.IsNullOrWhiteSpace(input))
                return;

            input = input.ConvertPersianNumbersToEnglish();
        }
    }
}
