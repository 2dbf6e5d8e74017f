/*
 * Loads the current user's name and health profile from the local Realm database into bindable
 * properties and saves edits to the server as an update of the registration. Saving builds one
 * RegisterUserDto from the edited values, plus fields the page does not edit, which are taken from
 * the stored user and profile. After a successful post, a sync with the server runs and the page
 * closes. Errors keep the page open with a message, or log the user out on a 401.
 */
namespace JalviVo.ViewModels
{
    using System;
    using System.Linq;
    using Flurl.Http;
    using Helpers;
    using Models;
    using Models.DTO;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using Realms;
    using Services.Interfaces;
    using Strings;

    /// <summary>
    /// Shows the user's name and health profile from the local database and sends changes to the
    /// server as an update of the registration, then pulls the user and profile back.
    /// </summary>
    public class UserProfilePageViewModel : ViewModelBase
    {
        private readonly Realm _realm;
        private readonly ISyncService _syncService;
        private string _firstName;
        private string _lastName;
        private string _email;
        /// <summary>
        /// Stays today unless a profile with a birth date is loaded.
        /// </summary>
        private DateTime _dateOfBirth = DateTime.Today;
        private int _height;
        private int _minimumBeforeMeal;
        private int _maximumBeforeMeal;
        private int _minimumAfterMeal;
        private int _maximumAfterMeal;

        public UserProfilePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService, ISyncService syncService)
            : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);
            _syncService = syncService;
            SaveCommand = new DelegateCommand(ExecuteSaveCommand).ObservesCanExecute(() => IsNotBusy);
            CancelCommand = new DelegateCommand(async () => await _navigationService.GoBackAsync());
        }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
        public string LastName { get => _lastName; set => SetProperty(ref _lastName, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public DateTime DateOfBirth { get => _dateOfBirth; set => SetProperty(ref _dateOfBirth, value); }
        public int Height { get => _height; set => SetProperty(ref _height, value); }
        public int MinimumBeforeMeal { get => _minimumBeforeMeal; set => SetProperty(ref _minimumBeforeMeal, value); }
        public int MaximumBeforeMeal { get => _maximumBeforeMeal; set => SetProperty(ref _maximumBeforeMeal, value); }
        public int MinimumAfterMeal { get => _minimumAfterMeal; set => SetProperty(ref _minimumAfterMeal, value); }
        public int MaximumAfterMeal { get => _maximumAfterMeal; set => SetProperty(ref _maximumAfterMeal, value); }

        /// <summary>
        /// Looked up by primary key each time it is read; null when the user is not stored locally.
        /// </summary>
        private User CurrentUser => _realm.Find<User>(Settings.CurrentUserId);

        /// <summary>
        /// First non-deleted profile for the user; null when none exists.
        /// </summary>
        private UserProfile CurrentProfile => _realm.All<UserProfile>().FirstOrDefault(p => p.UserId == Settings.CurrentUserId && !p.IsDeleted);

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var user = CurrentUser;
            // With no stored user, the names and e-mail become null.
            FirstName = user?.FirstName;
            LastName = user?.LastName;
            Email = user?.Email;

            var profile = CurrentProfile;
            // Without a profile, the health fields keep their defaults or earlier values.
            if (profile != null)
            {
                // The stored DateTimeOffset is shifted to local time before taking the date, so
                // the day shown is the local one; a null birth date becomes today.
                DateOfBirth = profile.DateOfBirth?.LocalDateTime.Date ?? DateTime.Today;
                Height = profile.Height;
                MinimumBeforeMeal = profile.MinimumBeforeMeal;
                MaximumBeforeMeal = profile.MaximumBeforeMeal;
                MinimumAfterMeal = profile.MinimumAfterMeal;
                MaximumAfterMeal = profile.MaximumAfterMeal;
            }
        }

        private async void ExecuteSaveCommand()
        {
            IsBusy = true;
            // Read again at save time, so the carried-over fields come from the records as they
            // are now.
            var user = CurrentUser;
            var profile = CurrentProfile;
            var registerUserDto = new RegisterUserDto
            {
                IsUpdate = true,
                User = new User
                {
                    Id = Settings.CurrentUserId,
                    UserName = user?.UserName,
                    FirstName = FirstName,
                    LastName = LastName,
                    Email = Email,
                    PhoneNumber = user?.PhoneNumber
                },
                DateOfBirth = DateOfBirth,
                Height = Height,
                GenderId = profile?.GenderId,
                BloodTypeId = profile?.BloodTypeId,
                MinimumBeforeMeal = MinimumBeforeMeal,
                MaximumBeforeMeal = MaximumBeforeMeal,
                MinimumAfterMeal = MinimumAfterMeal,
                MaximumAfterMeal = MaximumAfterMeal,
                MinimumHbA1c = (decimal?)profile?.MinimumHbA1c,
                MaximumHbA1c = (decimal?)profile?.MaximumHbA1c,
                RegularInsulinTypeId = profile?.RegularInsulinTypeId,
                NPHInsulinTypeId = profile?.NphInsulinTypeId,
                MixInsulinTypeId = profile?.MixInsulinTypeId
            };

            try
            {
                // Unlike registration, this call carries the user's bearer token.
                await $"{AppConstants.EditUserUri}".WithOAuthBearerToken(Settings.CurrentUserToken).PostJsonAsync(registerUserDto);
            }
            catch (FlurlHttpException exception)
            {
                // Cleared first, so every branch below leaves the command enabled.
                IsBusy = false;
                if (!exception.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer, Resources.Ok);
                }
                else if (exception.Call.HttpStatus == System.Net.HttpStatusCode.Unauthorized)
                {
                    await ((App)App.Current).LogoutUserAsync();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
                }

                return;
            }

            // Runs only after the server accepted the update; AfterEditUserConfig selects what
            // this sync covers.
            await _syncService.SyncWithServerAsync(SyncConfigurations.AfterEditUserConfig);
            IsBusy = false;
            await _navigationService.GoBackAsync();
        }
    }
}
