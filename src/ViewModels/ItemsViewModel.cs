/*
 * Keeps the signed-in user's own ads and performs every create, update and delete against the data
 * store. The constructor subscribes to MessagingCenter messages from the new-item view model, the
 * detail page and the detail view model; each handler calls the store, updates Items, shows a
 * short alert and, for add and update, invokes the sender's completion delegate. Loading fetches
 * the user's ads and then removes any older than one month.
 */
using Barter.Models;
using Barter.Services;
using Barter.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public static int MAXIMUM_NUMBER_FREE_ADS = 5;

        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public User User { get; set; }

        public ItemsViewModel()
        {
            Title = "My Ads";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<NewItemViewModel, ItemCallback>(
                this,
                "AddItem",
                async (NewItemViewModel obj, ItemCallback itemCallback) =>
                {
                    var item = itemCallback.Item;

                    // The returned id is nullable; null means the store did not create the ad.
                    var newItem = await DataStore.AddUserItemAsync(User.Id, item);
                    if (newItem != null)
                    {
                        item.Id = newItem.Value;
                        // The store's id is written into the item before it is added, so later
                        // updates and deletes address the stored record.
                        Items.Add(item);

                        if (item.Image != null)
                        {
                            // The image is uploaded only once the ad exists, because the upload is
                            // keyed by the new id.
                            var uploaded = await DataStore.UploadFileAsync(newItem.Value, item.Image, "jpg");

                            if (uploaded)
                                DependencyService.Get<IMessage>().ShortAlert("Ad created successfully.");
                            else
                                DependencyService.Get<IMessage>().ShortAlert("Could not upload file.");
                        }
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert("Could not create ad.");

                    // Called on every path, success or failure, so the sender's IsBusy is always
                    // cleared.
                    itemCallback.Callback();
                });

            MessagingCenter.Subscribe<ItemDetailPage, Item>(
                this,
                "DeleteItem",
                async (ItemDetailPage obj, Item item) =>
                {
                    var deleted = await DataStore.DeleteItemAsync(item.Id);
                    if (deleted)
                    {
                        // The item leaves the list only after the store confirms the delete.
                        Items.Remove(item);
                        DependencyService.Get<IMessage>().ShortAlert("Ad deleted successfully.");
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert("Could not delete ad.");
                });


            MessagingCenter.Subscribe<ItemDetailViewModel, ItemCallback>(
                this,
                "UpdateItem",
                async (ItemDetailViewModel obj, ItemCallback itemCallback) =>
                {
                    var item = itemCallback.Item;

                    var updated = await DataStore.UpdateItemAsync(item);

                    if (updated)
                    {
                        // The image is uploaded again on every successful update, keyed by the
                        // existing id.
                        var filesUpdated = await DataStore.UploadFileAsync(item.Id, item.Image, "jpg");

                        if (filesUpdated)
                        {
                            Items.Remove(item);
                            // Removing the item and adding a new Item built from it makes the
                            // collection raise change events for the edited ad.
                            Items.Add(new Item(item));

                            DependencyService.Get<IMessage>().ShortAlert("Ad updated successfully.");
                        }
                        else
                            DependencyService.Get<IMessage>().ShortAlert("Could not upload file.");
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert("Could not update ad.");

                    itemCallback.Callback();
                });
        }

        public async Task ExecuteLoadItemsCommand()
        {
            // Nothing is loaded until User is set, and an active load blocks a second one through
            // the base IsBusy.
            if (User == null)
                return;

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                var items = await DataStore.GetItemsAsync(User.Id);

                if (items != null)
                {
                    foreach (var item in items)
                        Items.Add(item);

                    // Runs after the list is filled, so expired ads appear briefly and are then
                    // removed one by one.
                    await DeleteExpiredAds(items);
                }
            }
            catch (Exception e)
            {
                // Any exception from fetching or deleting is shown as a long alert, and finally
                // still clears IsBusy.
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Iterates the fetched sequence rather than Items, so removing from Items inside the loop
        /// does not change what is being enumerated.
        /// </summary>
        private async Task DeleteExpiredAds(IEnumerable<Item> items)
        {
            if (items == null)
                return;

            foreach (var item in items)
            {
                // Strictly older than one month: with today 15 March, an ad created 14 February is
                // deleted and one created 15 February at the same hour or later is kept.
                if (item.CreationDate < DateTime.Now.AddMonths(-1))
                {
                    var deleted = await DataStore.DeleteItemAsync(item.Id);
                    if (deleted)
                        Items.Remove(item);
                }
            }
        }

        public void ResetViewModel()
        {
            Items.Clear();
            User = null;
        }
    }
}
