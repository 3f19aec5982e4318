/*
 * Lets the user pick one of their own items and then loads other items that match it by price,
 * within a geographic box around the user. The page binds to its own BarterViewModel. On
 * appearing, it borrows the ItemsViewModel from the current page of the MainPage's ads navigation
 * page and loads items through it while no user is stored. Each appearance resyncs the picker's
 * owned items, and tapping the image opens the active item's photo in a modal.
 */
using System;

using Barter.Models;
using Barter.ViewModels;
using Barter.Services;
using Barter.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Linq;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarterPage : ContentPage
    {
        public BarterViewModel barterViewModel;
        /// <summary>
        /// Assigned in OnAppearing; PickerSelectedIndexChanged reads its User, so the page must
        /// have appeared first.
        /// </summary>
        public ItemsViewModel itemsViewModel;
        public BarterPage()
        {
            InitializeComponent();

            BindingContext = barterViewModel = new BarterViewModel();

            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += (sender, args) =>
            {
                // Only an item with an image path opens the photo page, which gets that path under
                // /images/ of the data store's base address.
                if(!string.IsNullOrEmpty(barterViewModel.ActiveItem.Url))
                    Navigation.PushModalAsync(new NavigationPage(new PhotoPage(new Uri(DataStore.BaseAddress + "/images/" + barterViewModel.ActiveItem.Url), barterViewModel.ActiveItem.Title)));
            };
            placeholderImage.GestureRecognizers.Add(singleTap);
        }

        public async void PickerSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var selectedItem = picker.SelectedItem as Item;
            if (selectedItem is Item)
            {
                barterViewModel.MySelectedItem = selectedItem;
                User user = itemsViewModel.User;
                // The search area spans the user's Distance around their coordinates, and the
                // chosen item's price is the match criterion.
                GeoBoundingBox gbb = new GeoBoundingBox(user.Distance, (double)user.Latitude, (double)user.Longitude);
                await barterViewModel.LoadItemsThatMatchProfileAsync(user.Id, barterViewModel.MySelectedItem.Price, gbb);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Resolved once, from the grandparent page.
            if (itemsViewModel == null && Parent.Parent is MainPage)
            {
                MainPage mainPage = Parent.Parent as MainPage;
                if (mainPage.AdsNavigationPage.CurrentPage.BindingContext is ItemsViewModel)
                {
                    itemsViewModel = mainPage.AdsNavigationPage.CurrentPage.BindingContext as ItemsViewModel;
                }
            }

            if (barterViewModel.User == null)
            {
                await itemsViewModel.ExecuteLoadItemsCommand();
            }

            foreach (var item in itemsViewModel.Items.Concat(barterViewModel.MyItems))
            {
                // The picker list is rebuilt only when an owned item is missing from it or it lists an
                // item no longer owned. Clearing ActiveItem hides the stale match and shows the "no
                // matching items" label.
                if (!barterViewModel.MyItems.Contains(item) || !itemsViewModel.Items.Contains(item))
                {
                    // ToList makes a separate copy, so the picker keeps its own list.
                    barterViewModel.MyItems = itemsViewModel.Items.ToList();
                    barterViewModel.ActiveItem = null;
                    break;
                }
            }

            // Stored last, so later appearances skip the reload.
            barterViewModel.User = itemsViewModel.User;
        }
    }
}
