/*
 * Root tabbed page that exposes its five XAML-declared navigation tabs as public properties and,
 * each time it appears, drops the profile, barter and ads tabs when the profile view model's user
 * has no email.
 */
using Barter.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public NavigationPage LoginNavigationPage { get; set; }
        public NavigationPage RegistrationNavigationPage { get; set; }
        public NavigationPage ProfileNavigationPage { get; set; }
        public NavigationPage BarterNavigationPage { get; set; }
        public NavigationPage AdsNavigationPage { get; set; }

        public MainPage()
        {
            InitializeComponent();

            // The XAML-generated fields are only set by InitializeComponent, so these copies must
            // come after that call.
            LoginNavigationPage = loginNavigationPage;
            RegistrationNavigationPage = registrationNavigationPage;
            ProfileNavigationPage = profileNavigationPage;
            BarterNavigationPage = barterNavigationPage;
            AdsNavigationPage = adsNavigationPage;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the profile tab's current page has another kind of binding context, no tabs are
            // removed.
            if(profileNavigationPage.CurrentPage.BindingContext is ProfileViewModel)
            {
                ProfileViewModel viewModel = profileNavigationPage.CurrentPage.BindingContext as ProfileViewModel;

                // A null or empty email means the three member-only tabs are removed.
                if (string.IsNullOrEmpty(viewModel.User.Email))
                {
                    // Nothing in this class adds these tabs back, so later appearances find them
                    // already gone.
                    Children.Remove(profileNavigationPage);
                    Children.Remove(barterNavigationPage);
                    Children.Remove(adsNavigationPage);
                }
            }
        }
    }
}
