/*
 * Handles the profile page's user actions and forwards them to a ProfileViewModel, which the
 * constructor creates and also sets as the binding context. Deleting the account and signing out
 * both end in ResetMainPage. ResetMainPage clears the view models behind MainPage's navigation
 * pages, then replaces the signed-in children with the login and registration pages. Changing the
 * email disables the entry and button, checks that the address is free and valid, then emails a
 * generated confirmation code. Each failed step turns the controls back on so the user can try
 * again.
 */
using System;

using Xamarin.Forms;

using Barter.ViewModels;
using Barter.Converters;
using Barter.Services;
using Barter.Models;
using Barter.Views;

namespace Barter.Views
{
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor to the same instance used as BindingContext, so bound
        /// controls and the handlers share one state.
        /// </summary>
        public ProfileViewModel profileViewModel;
        public ProfilePage()
        {
            InitializeComponent();

            BindingContext = profileViewModel = new ProfileViewModel();

            // deleteUserLabel only exists after InitializeComponent, so this wiring must stay
            // after that call; the recognizer lets the label act as a button.
            TapGestureRecognizer deleteAccountLabelTapRecogniser = new TapGestureRecognizer( );
            deleteAccountLabelTapRecogniser.Tapped += ( s, e ) => DeleteUser();
            deleteUserLabel.GestureRecognizers.Add( deleteAccountLabelTapRecogniser );
        }

        /// <summary>
        /// async void lets the tap lambda call it without awaiting. The page is reset only if the
        /// user answers Yes and the view model's DeleteUser returns true.
        /// </summary>
        private async void DeleteUser( )
        {
            if ( await DisplayAlert( "Delete Account", "Are you sure you want to delete your account?", "Yes", "No" ) )
            {
                if ( await profileViewModel.DeleteUser( ) )
                {
                    ResetMainPage( );
                }
            }
        }

        private void ResetMainPage( )
        {
            // Only a page whose grandparent is a MainPage resets anything; in any other position
            // the method does nothing.
            if ( Parent.Parent is MainPage )
            {
                MainPage mainPage = Parent.Parent as MainPage;

                // Each view model comes from the current page of its navigation stack. The as-cast
                // gives null when that page is bound to another type, and that view model is then
                // skipped.
                BarterViewModel barterViewModel = ( mainPage.BarterNavigationPage.CurrentPage.BindingContext as BarterViewModel );
                if ( barterViewModel != null )
                    barterViewModel.ResetViewModel( );

                ItemsViewModel adsViewModel = ( mainPage.AdsNavigationPage.CurrentPage.BindingContext as ItemsViewModel );
                if ( adsViewModel != null )
                    adsViewModel.ResetViewModel( );

                // This local hides the field and can be a different instance if another page is on
                // top of the profile stack.
                ProfileViewModel profileViewModel = ( mainPage.ProfileNavigationPage.CurrentPage.BindingContext as ProfileViewModel );
                if ( profileViewModel != null )
                    profileViewModel.ResetViewModel( );

                LoginViewModel loginViewModel = ( mainPage.LoginNavigationPage.CurrentPage.BindingContext as LoginViewModel );
                if( loginViewModel != null )
                    loginViewModel.ResetViewModel( );

                // The view models are reset before their pages are removed. After this, MainPage
                // shows only the login and registration pages.
                mainPage.Children.Remove( mainPage.BarterNavigationPage );
                mainPage.Children.Remove( mainPage.AdsNavigationPage );
                mainPage.Children.Remove( mainPage.ProfileNavigationPage );
                mainPage.Children.Add( mainPage.LoginNavigationPage );
                mainPage.Children.Add( mainPage.RegistrationNavigationPage );
            }
        }

        // Update location
        private async void Geolocation_Clicked( object sender, EventArgs e )
        {
            ErrorType error = await profileViewModel.RefreshGeolocation();

            // Only a geolocation error produces feedback; any other error value passes silently.
            if( error == ErrorType.Geolocation )
                await DisplayAlert("Location Services", "Could not retrieve your geolocation. Please turn location services on from your device settings and enable location in app permissions then try again.", "Ok");
        }

        // Change Email Clicked
        private async void ConfirmEmail_Clicked( object sender, EventArgs e )
        {
            // Null entry text becomes an empty string, which then goes on to UserExists and
            // IsValidEmail.
            profileViewModel.Email = ( emailEntry.Text ?? string.Empty ).Trim();
            // Disabling both controls blocks a second submit while the awaits run; every failure
            // path below turns them back on.
            profileViewModel.IsEmailEntryEnabled = false;
            profileViewModel.IsConfirmEmailButtonEnabled = false;

            // Verify whether this email is already in use or not.
            if ( await profileViewModel.UserExists( profileViewModel.Email ) )
            {
                DependencyService.Get<IMessage>().LongAlert( "That email is taken. Try another one." );
                profileViewModel.IsEmailEntryEnabled = true;
                profileViewModel.IsConfirmEmailButtonEnabled = true;
                return;
            }

            // Verify email validity
            if ( !EmailClient.IsValidEmail( profileViewModel.Email ) )
            {
                DependencyService.Get<IMessage>().ShortAlert( "Invalid email. Try another one." );
                profileViewModel.IsEmailEntryEnabled = true;
                profileViewModel.IsConfirmEmailButtonEnabled = true;
                return;
            }

            // Send the confirmation code to this address.
            // The user will get it and will enter it in the Confirmation code box to confirm the email.
            string subject = "BarterApp Confirmation Email";
            string content = "Welcome to BarterApp fellow barterer!<br /><br />" +
                             "To confirm your email, copy and paste the following confirmation code in the corresponding field in the app." +
                             "<br />The confirmation code is <b>" + profileViewModel.GeneratedEmailConfirmationCode.ToString() + "</b>" +
                             "<br/><br />" +
                             "If you did not create a BarterApp account with this email, please contact us <a href='mailto: admin@contact.example'>here</a>.";

            if ( await profileViewModel.SendEmailAsync( profileViewModel.Email, subject, content ) )
            {
                DependencyService.Get<IMessage>().LongAlert( "A confirmation code has been emailed to you." );
                // On success the entry and button stay disabled and the confirmation code box is
                // shown instead.
                profileViewModel.IsConfirmationCodeVisible = true;
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert( "Unable to send the email. Try again later." );

                profileViewModel.IsEmailEntryEnabled = true;
                profileViewModel.IsConfirmEmailButtonEnabled = true;
            }
        }

        void SignOut_Clicked( object sender, EventArgs e )
        {
            // Sign-out only resets the page layout and view models here; no view model sign-out
            // call is made.
            ResetMainPage( );
            DependencyService.Get<IMessage>().ShortAlert( "See you soon!" );
        }

    }
}
