/*
 * Shows a list of items and lets the user open one or add a new one. Both open as modal pages. The
 * constructor creates an ItemsViewModel that serves as both the binding context and the field the
 * handlers read. Each time the page appears, it copies the user from the profile page's view model
 * so the free-ad limit check sees the current account.
 */
using Barter.Models;
using Barter.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Barter.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemsPage : ContentPage {
		#region Fields

		public ItemsViewModel itemsViewModel;
		public ProfileViewModel profileViewModel;

		#endregion

		#region Constructors

		public ItemsPage() {
			InitializeComponent();

            // The binding context and the field are one instance, so the XAML and the handlers
            // work on the same view model.
            BindingContext = itemsViewModel = new ItemsViewModel();
		}

		#endregion

		#region Methods
		private async void OnItemSelected( object sender, SelectedItemChangedEventArgs args ) {
			var item = args.SelectedItem as Item;
			if ( item == null )
				return;

			ItemDetailPage itemDetailPage = new ItemDetailPage( new ItemDetailViewModel( item ) );
			await Navigation.PushModalAsync( new NavigationPage( itemDetailPage ) );
			itemDetailPage.LoadImage();

			// Clearing the selection lets the same item be tapped again. It also raises this
			// handler with a null item, which the early return ignores.
			ItemsListView.SelectedItem = null;
		}

		private async void AddItem_Clicked( object sender, EventArgs e ) {
            // With a limit of 3, a non-Pro user who already has 3 items gets the alert instead of
            // the new-item page.
            if (!itemsViewModel.User.Pro && itemsViewModel.Items.Count >= ItemsViewModel.MAXIMUM_NUMBER_FREE_ADS)
            {
                await DisplayAlert("Limit reached", "You have reached the maximum allowable number of free ads.", "Ok");
            }
            else
            {
                await Navigation.PushModalAsync(new NavigationPage(new NewItemPage()));
            }
		}

		protected override void OnAppearing() {
			base.OnAppearing();

			// The profile view model is looked up only once, through the MainPage two levels up,
			// and kept for later appearances.
			if (profileViewModel == null && Parent.Parent is MainPage)
			{
				var mainPage = Parent.Parent as MainPage;
				if (mainPage.ProfileNavigationPage.CurrentPage.BindingContext is ProfileViewModel)
				{
					profileViewModel = mainPage.ProfileNavigationPage.CurrentPage.BindingContext as ProfileViewModel;
				}
			}

            // The user is copied again on every appearance, so Pro status changes on the profile
            // page take effect here.
            if (profileViewModel?.User != null)
            {
                itemsViewModel.User = profileViewModel.User;
            }
        }

		#endregion
	}
}
