/*
 * Holds the profile-editing state for a User. Email and password changes are opt-in: commands
 * switch EditEmail and EditPassword on or off. UpdateUserCommand validates the active edits,
 * copies them and Distance onto User, and then sends User to DataStore. An email edit passes only
 * when the typed code matches a GUID created per instance, and resets replace that GUID. Location
 * comes from GeoLocation and is shown as absolute latitude and longitude with cardinal letters.
 * These are re-announced whenever User or its coordinates change. ResetViewModel returns every
 * field to its starting value.
 */
using Barter.Models;
using Barter.Services;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        private string email = string.Empty;
        private User user;
        /// <summary>
        /// Default for Distance; ResetViewModel restores the same 50, and every update copies it
        /// onto User.Distance.
        /// </summary>
        private double distance = 50d;
        private string password = string.Empty;
        private string passwordConfirmation = string.Empty;
        private string emailConfirmationCode = string.Empty;
        private bool isConfirmationCodeVisible;
        private bool isConfirmEmailButtonEnabled = true;
        private const int MINIMUM_PASSWORD_LENGTH = 8;
        private bool isEmailEntryEnabled = true;

        /// <summary>
        /// These flags choose which optional edits ExecuteUpdateUserCommand validates and applies;
        /// when a flag is false, the typed Email or Password is ignored.
        /// </summary>
        private bool editEmail;
        private bool editPassword;

        public ProfileViewModel()
        {
            User = new User();

            // Can-execute always returns true, and the lambda drops the bool from
            // ExecuteUpdateUserCommand, so the outcome is reported only through its alerts.
            UpdateUserCommand = new RelayCommand(async () => await ExecuteUpdateUserCommand(), () => true, this);

            ChangePasswordCommand = new RelayCommand(() => ExecuteChangePasswordCommand(), () => true, this);

            ResetPasswordCommand = new RelayCommand(() => ExecuteResetPasswordCommand(), () => true, this);

            ChangeEmailCommand = new RelayCommand(() => ExecuteChangeEmailCommand(), () => true, this);

            ResetEmailCommand = new RelayCommand(() => ExecuteResetEmailCommand(), () => true, this);

            // EmailConfirmationCode must equal this value's ToString() form (32 lowercase hex
            // digits with four hyphens) before an email edit validates; ExecuteResetEmailCommand
            // and ResetViewModel replace it.
            GeneratedEmailConfirmationCode = Guid.NewGuid();
        }

        public async Task<ErrorType> RefreshGeolocation()
        {
            var error = ErrorType.None;
            // A null position leaves User's coordinates untouched and reports
            // ErrorType.Geolocation to the caller.
            var position = await GeoLocation.GetGeoLocation();

            if (position != null)
            {
                User.Latitude = position.Latitude;
                User.Longitude = position.Longitude;
                // The coordinates are written straight onto User and bypass the User setter, so
                // the derived location properties have to be re-announced here.
                OnGeoLocationChanged();
            }
            else
            {
                error = ErrorType.Geolocation;
            }

            return error;
        }

        private void ExecuteChangePasswordCommand()
        {
            EditPassword = true;
        }

        private void ExecuteResetPasswordCommand()
        {
            // Both password fields are cleared along with leaving edit mode, so enabling
            // EditPassword again starts from empty input.
            Password = string.Empty;
            PasswordConfirmation = string.Empty;
            EditPassword = false;
        }

        public bool EditEmail
        {
            get => editEmail;
            set
            {
                editEmail = value;
                OnPropertyChanged(nameof(EditEmail));
            }
        }
        public bool EditPassword
        {
            get => editPassword;
            set
            {
                editPassword = value;
                OnPropertyChanged(nameof(EditPassword));
            }
        }

        /// <summary>
        /// Returns the magnitude for display, with the sign moved into the cardinality letters; a
        /// missing coordinate stays null. Example: latitude -33.9 gives 33.9 and S.
        /// </summary>
        public double? AbsLatitude => User.Latitude.HasValue ? Math.Abs(User.Latitude.Value) : User.Latitude;
        public double? AbsLongitude => User.Longitude.HasValue ? Math.Abs(User.Longitude.Value) : User.Longitude;

        /// <summary>
        /// Only strictly positive values count as N (or E below); exactly 0 yields S or W, and a
        /// missing coordinate yields an empty string.
        /// </summary>
        public string LatitudeCardinality => User.Latitude.HasValue ? (User.Latitude.Value > 0 ? "N" : "S") : string.Empty;

        public string LongitudeCardinality =>
            User.Longitude.HasValue ? (User.Longitude.Value > 0 ? "E" : "W") : string.Empty;

        public User User
        {
            get => user;
            set
            {
                user = value;
                OnPropertyChanged(nameof(User));
                // A new User object brings new coordinates, so all four derived location
                // properties are raised along with User.
                OnGeoLocationChanged();
            }
        }

        private void OnGeoLocationChanged()
        {
            OnPropertyChanged(nameof(AbsLatitude));
            OnPropertyChanged(nameof(AbsLongitude));
            OnPropertyChanged(nameof(LatitudeCardinality));
            OnPropertyChanged(nameof(LongitudeCardinality));
        }

        #region Properties

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public double Distance
        {
            get { return distance; }
            set
            {
                distance = value;
                OnPropertyChanged(nameof(Distance));
            }
        }

        public Guid GeneratedEmailConfirmationCode { get; set; }

        public string EmailConfirmationCode
        {
            get { return emailConfirmationCode; }
            set
            {
                emailConfirmationCode = value;
                OnPropertyChanged(nameof(EmailConfirmationCode));
            }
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

        #endregion

        private async Task<bool> ExecuteUpdateUserCommand()
        {
            // IsValidAccountUpdate shows its own alerts; when it fails, nothing on User is
            // modified.
            if (!IsValidAccountUpdate())
                return false;

            if (EditEmail)
            {
                User.Email = Email;
            }

            if (EditPassword)
            {
                // A fresh salt and hash are made from the typed Password each time; only Hashcode
                // and Salt reach User, never the plain text.
                var saltedHash = new SaltedHash(Password);
                User.Hashcode = saltedHash.Hashcode;
                User.Salt = saltedHash.Salt;
            }

            // Distance is copied on every update, whether or not an email or password edit is
            // active.
            User.Distance = Distance;

            // User is changed before the store call, so after a false result the local User still
            // holds the edited values.
            var result = await DataStore.UpdateUserAsync(User);
            if (result)
            {
                DependencyService.Get<IMessage>().ShortAlert("Account updated successfully.");
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert("Could not update your account. Try again later.");
            }

            return result;
        }

        private bool IsValidAccountUpdate()
        {
            // The checks are not short-circuited, so an invalid email and an invalid password each
            // show their own alert in one call.
            var valid = true;

            if (EditEmail)
            {
                // The comparison is exact and case-sensitive with no trimming, unlike the
                // registration check; an empty code never matches.
                if (!EmailConfirmationCode.Equals(GeneratedEmailConfirmationCode.ToString()))
                {
                    DependencyService.Get<IMessage>().ShortAlert("You have not confirmed your email.");
                    valid = false;
                }
            }
            if (EditPassword)
            {
                // Uses the shared static minimum from RegistrationViewModel (declared as 8).
                // Length is tested first, so a short password shows only the length alert even
                // when the confirmation differs.
                if (Password.Length < RegistrationViewModel.MINIMUM_PASSWORD_LENGTH)
                {
                    DependencyService.Get<IMessage>()
                        .ShortAlert("Your password must be at least 8 characters long.");
                    valid = false;
                }
                else if (!Password.Equals(PasswordConfirmation))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Password does not match the confirm password.");
                    valid = false;
                }
            }

            return valid;
        }

        private void ExecuteResetEmailCommand()
        {
            IsEmailEntryEnabled = true;
            IsConfirmationCodeVisible = false;
            // The confirm button is disabled and the code is regenerated below, so any earlier
            // code value no longer matches.
            IsConfirmEmailButtonEnabled = false;

            Email = string.Empty;
            EmailConfirmationCode = string.Empty;

            EditEmail = false;
            GeneratedEmailConfirmationCode = Guid.NewGuid();
        }

        private void ExecuteChangeEmailCommand()
        {
            IsEmailEntryEnabled = true;
            // Only unlocks the entry and edit mode; confirmation-code visibility and the confirm
            // button keep their current state.
            EditEmail = true;
        }

        #region Properties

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

        public async Task<bool> DeleteUser()
        {
            // On success User becomes a new empty object, which also clears the shown location
            // through the User setter; on failure User is kept.
            var result = await DataStore.DeleteUserAsync(User.Id);
            if (result)
            {
                DependencyService.Get<IMessage>().LongAlert("So sad to see you go...");
                User = new User();
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert("Could not delete your account. Try again later.");
            }

            return result;
        }

        public async Task<bool> UserExists(string email)
        {
            var user = await DataStore.GetUserAsync(email);
            // True when the store returns any user for that email, false when it returns null.
            return user != null;
        }

        public async Task<bool> SendEmailAsync(string to, string subject, string content)
        {
            var emailed = await DataStore.SendEmailAsync(to, subject, content);
            return emailed;
        }

        /// <summary>
        /// Restores every field to its initial value, including Distance 50 and a new confirmation
        /// GUID; unlike ExecuteResetEmailCommand, this leaves the confirm button enabled. The
        /// commands are kept.
        /// </summary>
        public void ResetViewModel()
        {
            User = new User();
            GeneratedEmailConfirmationCode = Guid.NewGuid();
            Email = string.Empty;
            Password = string.Empty;
            PasswordConfirmation = string.Empty;
            EmailConfirmationCode = string.Empty;
            Distance = 50d;
            IsConfirmEmailButtonEnabled = true;
            IsConfirmationCodeVisible = false;
            IsEmailEntryEnabled = true;
            EditEmail = false;
            EditPassword = false;
        }

        public RelayCommand UpdateUserCommand { get; set; }
        public RelayCommand ChangePasswordCommand { get; set; }
        public RelayCommand ResetPasswordCommand { get; set; }
        public RelayCommand ChangeEmailCommand { get; set; }
        public RelayCommand ResetEmailCommand { get; set; }
    }
}
