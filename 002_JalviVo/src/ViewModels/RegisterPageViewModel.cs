/*
 * Collects registration fields, validates each with its data annotation attributes as it is set,
 * and posts a new user to the server. On submit it rechecks the password confirmation. If any
 * errors remain, it shows them all in one alert. Otherwise it sends the user with the password
 * replaced by its SHA-256 hex digest. A server reply is shown as the alert text, no reply shows a
 * fixed message, and success returns to the previous page.
 */
namespace JalviVo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Security.Cryptography;
    using System.Text;
    using Flurl.Http;
    using Helpers;
    using Models;
    using Models.DTO;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using Strings;

    /// <summary>
    /// Creates an account. The password travels only as the hash that the app keeps for the
    /// offline login (User.ClientPassword).
    /// </summary>
    public class RegisterPageViewModel : ValidationBase
    {
        private string _lastName;
        private string _userName;
        private string _email;
        private string _password;
        private string _confirmPassword;
        private string _phoneNumber;

        public RegisterPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            RegisterCommand = new DelegateCommand(ExecuteRegisterCommand).ObservesCanExecute(() => IsNotBusy);
        }

        public DelegateCommand RegisterCommand { get; }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = nameof(Resources.UsernameCannotBeEmpty))]
        public string UserName
        {
            get => _userName;
            set
            {
                // Validation runs before SetProperty, on the incoming value.
                ValidateProperty(value);
                SetProperty(ref _userName, value);
            }
        }

        [EmailAddress(ErrorMessage = "آدرس ایمیل صحیح نیست")]
        public string Email
        {
            get => _email;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _email, value);
            }
        }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = nameof(Resources.PasswordCannotBeEmpty))]
        [RegularExpression(@"\w{3,}", ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.PasswordMustBeMoreThan3Chars))]
        public string Password
        {
            get => _password;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _password, value);
            }
        }

        /// <summary>
        /// Checked against Password as it stood when this value was set.
        /// </summary>
        [Compare(nameof(Password), ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.ConfirmPasswordMustMatchPassword))]
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _confirmPassword, value);
            }
        }

        /// <summary>
        /// Null or empty passes MinLength, so only a non-empty number must reach 10 characters.
        /// </summary>
        [MinLength(10, ErrorMessage = "شماره تلفن همراه را کامل وارد کنید")]
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // Conversion happens first, so both the length check and the stored value use the
                // converted text.
                ConvertToEnglishNumbers(ref value);
                ValidateProperty(value);
                SetProperty(ref _phoneNumber, value);
            }
        }

        private async void ExecuteRegisterCommand()
        {
            // The other fields are checked on arrival and as they change; the match with the
            // password goes stale when the password changes after it.
            ValidateProperty(ConfirmPassword, nameof(ConfirmPassword));
            // Any recorded error blocks the request; GetAllErrors gathers every field's messages,
            // which are joined into one alert.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                return;
            }

            IsBusy = true;
            // Hashing gives 32 bytes; BitConverter.ToString renders them as pairs such as
            // "0A-FF-…", and removing the dashes leaves 64 uppercase hex characters, which become
            // ClientPassword.
            var passwordHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Password));
            var registerUserDto = new RegisterUserDto
            {
                User = new User
                {
                    UserName = UserName,
                    LastName = LastName,
                    Email = Email,
                    PhoneNumber = PhoneNumber,
                    ClientPassword = BitConverter.ToString(passwordHash).Replace("-", "").ToUpper()
                }
            };

            try
            {
                // Posted without a bearer token.
                await $"{AppConstants.RegisterUserUri}".PostJsonAsync(registerUserDto);
            }
            catch (FlurlHttpException exception)
            {
                // Cleared before the alert, so the command is enabled again once the alert closes.
                IsBusy = false;
                if (exception.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(null, await exception.Call.Response.Content.ReadAsStringAsync(), Resources.Ok);
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer, Resources.Ok);
                }

                return;
            }

            IsBusy = false;
            await _pageDialogService.DisplayAlertAsync(null, "ثبت نام انجام شد، اکنون وارد شوید", Resources.Ok);
            await _navigationService.GoBackAsync();
        }
    }
}
