/*
 * Runs a two-step registration screen. The email button checks the address and mails a
 * confirmation code. The sign-up button hands off to the view model and reacts to the error it
 * returns. One RegistrationViewModel serves as the binding context, so the enabled and visible
 * flags set here drive the controls through bindings.
 */
using Barter.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Barter.Services;
using System;
using System.Security.Cryptography;
using Barter.Models;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        public RegistrationViewModel registrationViewModel;

        public RegistrationPage()
        {
            InitializeComponent();

            // Assigning both in one statement keeps the field and the BindingContext the same
            // object, so flag changes made through the field reach the bound controls.
            BindingContext = registrationViewModel = new RegistrationViewModel();
        }

        private async void ConfirmEmail_Clicked(object sender, EventArgs e)
        {
            // The null fallback keeps Trim from throwing when nothing was typed. Every later check
            // and the outgoing mail use this stored, trimmed address.
            registrationViewModel.User.Email = (emailEntry.Text ?? string.Empty).Trim();
            // The controls are disabled before any await so a second click can't start a parallel
            // check or send. Each failure path below turns them back on so the user can retry.
            registrationViewModel.IsEmailEntryEnabled = false;
            registrationViewModel.IsConfirmEmailButtonEnabled = false;

            if (!EmailClient.IsValidEmail(registrationViewModel.User.Email))
            {
                DependencyService.Get<IMessage>().ShortAlert("Invalid email. Try another one.");
                registrationViewModel.IsEmailEntryEnabled = true;
                registrationViewModel.IsConfirmEmailButtonEnabled = true;
                return;
            }

            var userExists = await registrationViewModel.UserExists(registrationViewModel.User.Email);

            if (userExists)
            {
                DependencyService.Get<IMessage>().LongAlert("That email is taken. Try another one.");
                registrationViewModel.IsEmailEntryEnabled = true;
                registrationViewModel.IsConfirmEmailButtonEnabled = true;
                return;
            }

            var emailSubject = "BarterApp Confirmation Email";
            // The body is HTML, and the code comes from the view model's
            // GeneratedEmailConfirmationCode.
            var message = "Welcome to BarterApp fellow barterer!<br /><br />To confirm your email, copy and paste the following confirmation code in the corresponding field in the app.<br />The confirmation code is <b>" + registrationViewModel.GeneratedEmailConfirmationCode.ToString() + "</b><br/><br />If you did not create a BarterApp account with this email, please contact us <a href='mailto: admin@swapmail.example'>here</a>.";

            bool isEmailSent = await registrationViewModel.SendEmailAsync(registrationViewModel.User.Email, emailSubject, message);

            if (isEmailSent)
            {
                DependencyService.Get<IMessage>().LongAlert("A confirmation code has been emailed to you.");
                // On success the email controls stay disabled, so the address can't change after
                // the code has been sent.
                registrationViewModel.IsConfirmationCodeVisible = true;
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert("Unable to send the email. Try again later.");
                registrationViewModel.IsEmailEntryEnabled = true;
                registrationViewModel.IsConfirmEmailButtonEnabled = true;
            }
        }

        public async void Signup_Clicked(object sender, EventArgs e)
        {
            var errorType = await registrationViewModel.SignUp();

            // Only None and Geolocation are handled; any other ErrorType value leaves the page
            // unchanged.
            switch (errorType)
            {
                case ErrorType.None:
                    // Assumes this page is nested twice under a MainPage. When it isn't, the pattern
                    // fails, so no tab switch happens and nothing throws.
                    if (Parent.Parent is MainPage mainPage)
                        mainPage.CurrentPage = mainPage.Children[0];

                    break;
                case ErrorType.Geolocation:
                    // The alert only tells the user to retry Sign Up; nothing on the page is
                    // reset.
                    await DisplayAlert("Location Services", "Your location is required in order to complete the registration. Could not retrieve your geolocation. Please turn location services on from your device settings and enable location in app permissions then click on Sign Up.", "Ok");
                    break;
            }
        }
    }
}
