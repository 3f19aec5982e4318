/*
 * Runs a login screen with two ways in: signing in with an email and password, or requesting a
 * one-time code by email and signing in with that code. Tapping the forgot-password label switches
 * the view model into request mode. Sending the code makes a new Guid, checks the email and the
 * user, then mails the Guid. Both sign-in handlers look up the user through the view model and
 * reset the form. They then hand the user to SignIn, which passes it to the profile and ads view
 * models and swaps the login and registration tabs for the signed-in tabs.
 */
using Barter.Models;
using Barter.ViewModels;
using Barter.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Holds the code from the latest send attempt. It is Guid.Empty until the first attempt
        /// and is replaced on each attempt, so only the newest code can match.
        /// </summary>
        Guid temporaryPassword;

        public LoginViewModel loginViewModel;
        /// <summary>
        /// Assigned only in SignIn, and only when the profile page's binding context is a
        /// ProfileViewModel; the temporary-password handler uses it right after SignIn.
        /// </summary>
        public ProfileViewModel profileViewModel;
        public ItemsViewModel itemsViewModel;

        public LoginPage()
        {
            temporaryPassword = Guid.Empty;
            InitializeComponent();
            // One instance is both the binding context and the field the handlers change, so flag
            // changes here reach the bound XAML.
            BindingContext = loginViewModel = new LoginViewModel();

            TapGestureRecognizer forgotPasswordTap = new TapGestureRecognizer();
            forgotPasswordTap.Tapped += (s, e) =>
            {
                CreateTemporaryPassword();
            };
            forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);

            TapGestureRecognizer signInTap = new TapGestureRecognizer();
            signInTap.Tapped += (s, e) =>
            {
                InitializeSignIn();
            };
            signInLabel.GestureRecognizers.Add(signInTap);

            // Fields are prefilled from Settings only when Remember is set; otherwise both start
            // empty.
            emailEntry.Text = Settings.Remember ? Settings.Email : string.Empty;
            passwordEntry.Text = Settings.Remember ? Settings.Password : string.Empty;
        }

        /// <summary>
        /// Returns the form to plain sign-in mode and clears the typed code. Runs on the sign-in
        /// tap and after each successful login, so the page is reset if shown again.
        /// </summary>
        void InitializeSignIn()
        {
            loginViewModel.ForgotPassword = false;
            loginViewModel.HasTemporaryPassword = false;
            loginViewModel.IsEmailEntryEnabled = true;
            emailEntry.Text = Settings.Remember ? Settings.Email : string.Empty;
            passwordEntry.Text = Settings.Remember ? Settings.Password : string.Empty;
            loginViewModel.TemporaryPassword = string.Empty;
        }

        private void CreateTemporaryPassword()
        {
            loginViewModel.ForgotPassword = true;
        }

        private async void SendTemporaryPassword_Clicked(object sender, EventArgs e)
        {
            // The new code is made before any check, so even a failed attempt makes an earlier
            // emailed code stop matching.
            temporaryPassword = Guid.NewGuid();
            // The address is locked during sending; each failure path unlocks it again.
            loginViewModel.IsEmailEntryEnabled = false;
            var email = emailEntry.Text.Trim();

            if (!EmailClient.IsValidEmail(email))
            {
                DependencyService.Get<IMessage>().ShortAlert("Invalid email. Try another one.");
                loginViewModel.IsEmailEntryEnabled = true;
                return;
            }

            if (!await loginViewModel.UserExists(email))
            {
                DependencyService.Get<IMessage>().LongAlert("That email does not exist.");
                loginViewModel.IsEmailEntryEnabled = true;
                return;
            }

            string subject = "BarterApp Temporary Password";
            string message = $"Hello fellow barterer!<br /><br />We received a request to send you a temporary password.<br />Your temporary password is <b>{temporaryPassword.ToString()}</b><br/><br />If you did not request a temporary password, please ignore this email or reply to us <a href='mailto: admin@tradeapp.example'>here</a>.";

            if (await loginViewModel.SendEmailAsync(email, subject, message))
            {
                DependencyService.Get<IMessage>().LongAlert("A temporary password has been emailed to you.");
                // On success the entry stays disabled, so emailEntry.Text remains the address the
                // code went to, which the temporary sign-in looks up.
                loginViewModel.HasTemporaryPassword = true;
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert("Unable to send the temporary password. Try again later.");
                loginViewModel.IsEmailEntryEnabled = true;                
            }
                
        }

        private async void SigninUsingPassword_Clicked(object sender, EventArgs e)
        {
            // The conditions are checked left to right, so empty text is rejected before Trim or
            // Length is reached. Any failed check, or a null user, falls through to the single
            // invalid-login alert.
            if (!string.IsNullOrEmpty(emailEntry.Text)
                && !string.IsNullOrEmpty(passwordEntry.Text)
                && EmailClient.IsValidEmail(emailEntry.Text.Trim())
                && passwordEntry.Text.Length >= RegistrationViewModel.MINIMUM_PASSWORD_LENGTH)
            {
                User user = await loginViewModel.GetUser(emailEntry.Text, passwordEntry.Text);

                if (user != null)
                {
                    // Credentials are stored only after a successful lookup and only when
                    // RememberMe is set.
                    if (loginViewModel.RememberMe)
                    {
                        Settings.Email = emailEntry.Text;
                        Settings.Password = passwordEntry.Text;
                    }
                    InitializeSignIn();
                    // Expects this page to sit inside a page whose parent is the MainPage.
                    MainPage main = Parent.Parent as MainPage;
                    SignIn(user, main.BarterNavigationPage);
                    DependencyService.Get<IMessage>().LongAlert("Hello fellow barterer!");
                    return;
                }
            }

            await DisplayAlert("Invalid Login", "You have entered an invalid username or password.", "Ok");
        }

        private async void SigninUsingTemporaryPassword_Clicked(object sender, EventArgs e)
        {
            // Guid.ToString gives the 36-character hyphenated form, so the typed code must match
            // it exactly, case included, apart from surrounding spaces.
            if (loginViewModel.TemporaryPassword.Trim().Equals(temporaryPassword.ToString().Trim()))
            {
                User user = await loginViewModel.GetUser(emailEntry.Text);

                if (user != null)
                {
                    InitializeSignIn();
                    MainPage main = (Parent.Parent as MainPage);
                    SignIn(user, main.ProfileNavigationPage);
                    // Opens the profile tab with password editing on, using the view model SignIn
                    // just stored.
                    profileViewModel.EditPassword = true;
                    await DisplayAlert("Reminder", "You can now change your password!", "Ok");
                    return;
                }
            }

            await DisplayAlert("Invalid Login", "You have entered an invalid username or password.", "Ok");
        }

        /// <summary>
        /// Does nothing unless the grandparent is a MainPage. Pushes the user into whichever
        /// profile and ads view models are current, then rebuilds the tab set.
        /// </summary>
        private void SignIn(User user, NavigationPage selectedPage)
        {
            if (Parent.Parent is MainPage)
            {
                MainPage main = Parent.Parent as MainPage;

                if (main.ProfileNavigationPage.CurrentPage.BindingContext is ProfileViewModel)
                {
                    profileViewModel = main.ProfileNavigationPage.CurrentPage.BindingContext as ProfileViewModel;
                    profileViewModel.User = user;
                }

                if (main.AdsNavigationPage.CurrentPage.BindingContext is ItemsViewModel)
                {
                    itemsViewModel = main.AdsNavigationPage.CurrentPage.BindingContext as ItemsViewModel;
                    itemsViewModel.User = user;
                }

                // The login and registration tabs are removed before the signed-in tabs are added,
                // so selectedPage is present among the children when it is selected.
                main.Children.Remove(main.LoginNavigationPage);
                main.Children.Remove(main.RegistrationNavigationPage);

                main.Children.Add(main.BarterNavigationPage);
                main.Children.Add(main.AdsNavigationPage);
                main.Children.Add(main.ProfileNavigationPage);
                main.SelectedItem = selectedPage;
            }
        }
    }
}
