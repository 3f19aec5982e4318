/*
 * Supports the login page: looks up users by email with a per-instance cache, checks passwords,
 * sends emails through the data store and holds the forgot-password and temporary-password state
 * that the page binds to. RememberMe writes straight through to Settings.
 */
using Barter.Services;
using Barter.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Barter.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        bool forgotPassword;
        bool hasTemporaryPassword;
        bool isEmailEntryEnabled = true;
        string temporaryPassword = string.Empty;
        /// <summary>
        /// Read from Settings once, when the view model is created.
        /// </summary>
        bool rememberMe = Settings.Remember;
        /// <summary>
        /// Users keyed by the exact email string, so a different letter case is a separate entry.
        /// </summary>
        IDictionary<string, User> cachedUsers;

        public LoginViewModel()
        {
            ResetCommand = new RelayCommand(
                    execute: () => ExecuteResetCommand(),
                    canExecute: () => true,
                    PropertyListener: this);

            cachedUsers = new Dictionary<string, User>();
        }

        public RelayCommand ResetCommand { get; set; }

        /// <summary>
        /// Returns the page to normal email entry by dropping the temporary-password state.
        /// </summary>
        void ExecuteResetCommand()
        {
            HasTemporaryPassword = false;
            IsEmailEntryEnabled = true;
            TemporaryPassword = string.Empty;
        }

        public async Task<User> GetUser(string email, string password)
        {
            // A cached null counts as a miss, so an unknown email is fetched from the store again
            // on every call.
            cachedUsers.TryGetValue(email, out var user);

            if (user == null)
            {
                user = await DataStore.GetUserAsync(email);
                cachedUsers[email] = user;
            }
               
            if (user != null)
                return SaltedHash.Verify(user.Salt, user.Hashcode, password) ? user : null;

            return user;
        }

        public async Task<User> GetUser(string email)
        {
            cachedUsers.TryGetValue(email, out var user);

            if (user == null)
            {
                user = await DataStore.GetUserAsync(email);
                cachedUsers[email] = user;
            }
            
            return user;
        }

        /// <summary>
        /// Goes straight to the store and ignores the cache, so it reflects accounts created since
        /// the last lookup.
        /// </summary>
        public async Task<bool> UserExists(string email)
        {
            var user = await DataStore.GetUserAsync(email);
            return user != null;
        }

        public bool ForgotPassword
        {
            get => forgotPassword;
            set
            {
                forgotPassword = value;
                OnPropertyChanged(nameof(ForgotPassword));
            }
        }

        public bool HasTemporaryPassword
        {
            get => hasTemporaryPassword;
            set
            {
                hasTemporaryPassword = value;
                OnPropertyChanged(nameof(HasTemporaryPassword));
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

        public string TemporaryPassword
        {
            get => temporaryPassword;
            set
            {
                temporaryPassword = value;
                OnPropertyChanged(nameof(TemporaryPassword));
            }
        }

        public bool RememberMe
        {
            get => rememberMe;
            set
            {
                rememberMe = value;
                // Saved to Settings as well as the field, so the choice is read back when the view
                // model is next created.
                Settings.Remember = value;
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        public async Task<bool> SendEmailAsync(string to, string subject, string content)
        {
            var emailSent = await DataStore.SendEmailAsync(to, subject, content);
            return emailSent;
        }

        public void ResetViewModel()
        {
            ForgotPassword = false;
            HasTemporaryPassword = false;
            IsEmailEntryEnabled = true;
            // TemporaryPassword and RememberMe are left as they are; the cache is emptied so the
            // next login fetches fresh data.
            cachedUsers.Clear();
        }
    }
}
