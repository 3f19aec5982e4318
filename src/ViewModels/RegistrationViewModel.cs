/*
 * Drives sign-up from the User being filled in, two password fields and a confirmation code.
 * SignupCommand's action is empty; its can-execute only checks that the input is well-formed.
 * SignUp does the actual work: it checks the code against a per-instance GUID and fetches
 * geolocation. It then stores a salted hash of the password on User and adds User through
 * DataStore. Each failure returns its own ErrorType. Success clears all input through
 * ExecuteResetCommand, which also issues a new GUID.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Barter.Models;
using Barter.Services;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class RegistrationViewModel : BaseViewModel
    {
        public RegistrationViewModel()
        {
            Title = "Sign up";
            User = new User();
            // The code the user must type back into EmailConfirmationCode; SignUp compares against
            // its ToString() form, and ExecuteResetCommand replaces it.
            GeneratedEmailConfirmationCode = Guid.NewGuid();

            //Command is executed if data is ok
            SignupCommand = new RelayCommand(() => { }, CanExecuteSignupCommand, this);
            // Reset can always run and clears all sign-up input.
            ResetCommand = new RelayCommand(() => ExecuteResetCommand(), () => true, this);
        }

        public RelayCommand SignupCommand { get; set; }
        public RelayCommand ResetCommand { get; set; }

        public Guid GeneratedEmailConfirmationCode { get; set; }

        private User user;
        private bool isConfirmEmailButtonEnabled = true;
        private bool isEmailEntryEnabled = true;
        private bool isConfirmationCodeVisible;
        private string emailConfirmationCode = string.Empty;
        private string password = string.Empty;
        private string passwordConfirmation = string.Empty;
        /// <summary>
        /// Public, static and writable, so one value is shared by every instance and by
        /// ProfileViewModel's password validation.
        /// </summary>
        public static int MINIMUM_PASSWORD_LENGTH = 8;

        #region Properties

        public User User
        {
            get { return user; }
            set
            {
                user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public string EmailConfirmationCode
        {
            get { return emailConfirmationCode; }
            set
            {
                emailConfirmationCode = value;
                OnPropertyChanged(nameof(EmailConfirmationCode));
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string PasswordConfirmation
        {
            get { return passwordConfirmation; }
            set
            {
                passwordConfirmation = value;
                OnPropertyChanged(nameof(PasswordConfirmation));
            }
        }

        #endregion

        public async Task<bool> SendEmailAsync(string to, string subject, string content)
        {

            // Passes straight through to DataStore and returns its success flag.
            return await DataStore.SendEmailAsync(to, subject, content);

        }

        private bool CanExecuteSignupCommand()
        {
            // Checks only the shape of the input: a code is present, both passwords are present
            // and equal, and the password meets the minimum length. Example: 'abcdefgh' twice with
            // any code passes, while 'abcdefg' fails. Whether the code is correct is left to
            // SignUp.
            return !string.IsNullOrEmpty(EmailConfirmationCode) && !string.IsNullOrEmpty(Password) &&
                   !string.IsNullOrEmpty(PasswordConfirmation) &&
                   Password.Equals(PasswordConfirmation) && Password.Length >= MINIMUM_PASSWORD_LENGTH;
        }

        public async Task<ErrorType> SignUp()
        {
            var result = ErrorType.None;

            // Both sides are trimmed, so surrounding spaces are tolerated, but the match is
            // ordinal and case-sensitive against the lowercase GUID text.
            if (EmailConfirmationCode.Trim().Equals(GeneratedEmailConfirmationCode.ToString().Trim()))
            {
                // Location is fetched only after the code passes; a null position stops sign-up
                // with ErrorType.Geolocation and shows no alert here.
                var position = await GeoLocation.GetGeoLocation();

                if (position != null)
                {
                    User.Latitude = position.Latitude;
                    User.Longitude = position.Longitude;
                    // Only the generated Hashcode and Salt are stored on User, not the password
                    // itself.
                    var saltedHash = new SaltedHash(Password);
                    User.Hashcode = saltedHash.Hashcode;
                    User.Salt = saltedHash.Salt;

                    var success = await DataStore.AddUserAsync(User);

                    if (success)
                    {
                        DependencyService.Get<IMessage>().LongAlert("Welcome aboard fellow barterer!");
                        // After success all input is cleared and User is replaced, so the created
                        // user can no longer be reached through User.
                        ExecuteResetCommand();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().LongAlert("Could not create your account. Try again later.");
                        result = ErrorType.Server;
                    }
                }
                else
                {
                    result = ErrorType.Geolocation;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("Incorrect confirmation code.");
                // The input and the generated code are kept, so the user can correct the code and
                // try again.
                result = ErrorType.ConfirmationCode;
            }

            return result;
        }

        private void ExecuteResetCommand()
        {
            IsConfirmEmailButtonEnabled = true;
            IsEmailEntryEnabled = true;
            IsConfirmationCodeVisible = false;
            // With a new GUID, any previously typed code no longer matches.
            GeneratedEmailConfirmationCode = Guid.NewGuid();
            EmailConfirmationCode = string.Empty;
            Password = string.Empty;
            PasswordConfirmation = string.Empty;
            User = new User();
        }

        public async Task<bool> UserExists(string email)
        {
            var user = await DataStore.GetUserAsync(email);
            // True when the store returns a user for that email, false when it returns null.
            return user != null;
        }

        public bool IsConfirmEmailButtonEnabled
        {
            get => isConfirmEmailButtonEnabled;
            set
            {
                isConfirmEmailButtonEnabled = value;
                OnPropertyChanged(nameof(IsConfirmEmailButtonEnabled));
            }
        }

        public bool IsConfirmationCodeVisible
        {
            get => isConfirmationCodeVisible;
            set
            {
                isConfirmationCodeVisible = value;
                OnPropertyChanged(nameof(IsConfirmationCodeVisible));
            }
        }

        public bool IsEmailEntryEnabled
        {
            get => isEmailEntryEnabled;
            set
            {
                isEmailEntryEnabled = value;
                OnPropertyChanged(nameof(IsEmailEntryEnabled));
            }
        }
    }
}
