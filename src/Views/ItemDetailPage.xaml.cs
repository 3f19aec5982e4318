/*
 * Lets the user edit an existing ad's title, price, description and photo, then save or delete it.
 * The constructor binds the view model and fills the fields from its Item. The current photo lives
 * in photoInBytes: PickPhoto_Clicked or LoadImage fills it, RemovePhoto_Clicked clears it, and the
 * tap, save and size check all read it. Saving validates the fields and passes them with a
 * callback to the view model, which closes the modal page when it reports completion. Deleting
 * asks for confirmation, broadcasts the item through MessagingCenter, then closes.
 */
namespace Barter.Views
{
    using Barter.ViewModels;
    using System;
    using System.IO;
    using System.Net;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Barter.Converters;
    using Barter.Services;
    using Barter.Models;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : ContentPage
    {
        ItemDetailViewModel itemDetailViewModel;
        /// <summary>
        /// Raw bytes of the photo now shown; null means the placeholder is showing.
        /// </summary>
        byte[] photoInBytes;

        public ItemDetailPage(ItemDetailViewModel itemDetailViewModel)
        {
            InitializeComponent();

            // The same instance is both binding context and field, so the handlers act on the view
            // model the XAML binds to.
            BindingContext = this.itemDetailViewModel = itemDetailViewModel;

            // Hook-up tap gesture recognizer.
            var photoPageGestureRecognizer = new TapGestureRecognizer();
            photoPageGestureRecognizer.Tapped += (_, args) =>
            {
                // Tapping does nothing while the placeholder is shown; each tap wraps the bytes in
                // a new MemoryStream, so PhotoPage gets its own stream.
                if (photoInBytes != null)
                {
                    Navigation.PushModalAsync(new NavigationPage(new PhotoPage(
                        photoStream: new MemoryStream(photoInBytes),
                        imageTitle: itemDetailViewModel.Item?.Title
                    )));
                }
            };

            placeholderImage.GestureRecognizers.Add(photoPageGestureRecognizer);

            // Requires Item to be non-null, since its members are read directly here.
            itemNameEntry.Text = itemDetailViewModel.Item.Title;
            // A zero price appears in the entry as "0".
            itemPriceEntry.Text = itemDetailViewModel.Item.Price.ToString();
            itemDescriptionEditor.Text = itemDetailViewModel.Item.Description;
        }

        async void DeleteItem_Clicked(object sender, EventArgs e)
        {
            var result = await DisplayAlert("Delete Ad", "Are you sure you want to delete this ad?", "Yes", "No");
            if (result)
            {
                // Subscribers to "DeleteItem" from this page type receive the item; the page
                // closes only after the user answers "Yes".
                MessagingCenter.Send(this, "DeleteItem", itemDetailViewModel.Item);
                await Navigation.PopModalAsync();
            }
        }

        async void UpdateItem_Clicked(object sender, EventArgs e)
        {
            // Rejects a save when the name or description is null or empty, when a given price is not
            // a number, or when a picked photo exceeds 5 * 1024^2 = 5,242,880 bytes. Price is optional,
            // and a null photo skips the size check.
            if (string.IsNullOrEmpty(itemNameEntry.Text) || string.IsNullOrEmpty(itemDescriptionEditor.Text) || (!string.IsNullOrEmpty(itemPriceEntry.Text) && !double.TryParse(itemPriceEntry.Text, out _)) || (photoInBytes != null && photoInBytes.Length > 5 * Math.Pow(1024, 2)))
            {
                await DisplayAlert("Invalid Ad", "Fill out all required fields and make sure image size is not greater than 5 MB.", "Ok");
            }
            else
            {
                // Navigation waits for this callback, so the page stays open until the view model
                // reports that the update is done.
                var itemCallback = new ItemCallback.TaskCompletedCallBack(UpdateCompletedCallback);
                // An empty price is saved as 0, e.g. "" gives 0 and "12.5" gives 12.5.
                itemDetailViewModel.UpdateItem(
                    itemNameEntry.Text, 
                    string.IsNullOrEmpty(itemPriceEntry.Text) ? 0 : Convert.ToDouble(itemPriceEntry.Text), 
                    itemDescriptionEditor.Text, 
                    photoInBytes, 
                    itemCallback);
            }
        }

        // Use delegate to guarantee that the item has been created on the database.
        async void UpdateCompletedCallback()
        {
            await Navigation.PopModalAsync();
        }

        private void RemovePhoto_Clicked(object sender, EventArgs e)
        {
            // Set to placeholder image.
            placeholderImage.Source = ImageSource.FromFile("placeholder_image.png");
            // With no photo left, picking is allowed again.
            itemDetailViewModel.IsPhotoPickerButtonEnabled = true;
            photoInBytes = null; // Remove reference to in memory byte array.
        }

        async void PickPhoto_Clicked(object sender, EventArgs e)
        {
            // The picker is disabled during picking; it is re-enabled only if the pick returns no
            // stream, or later by RemovePhoto_Clicked.
            itemDetailViewModel.IsPhotoPickerButtonEnabled = false;
            Stream stream = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();

            if (stream != null)
            {
                // Convert to byte array.
                // Reference: https://stackoverflow.com/a/1080445
                using (stream)
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    photoInBytes = ms.ToArray();

                    // The factory builds a new stream from the bytes each time the source is read,
                    // so the stream disposed by the using block is not needed.
                    var photoImage = new Image()
                    {
                        Source = ImageSource.FromStream(() => new MemoryStream(photoInBytes)),
                        BackgroundColor = Color.Gray
                    };

                    placeholderImage.Source = photoImage.Source;
                }
            }
            else
            {
                itemDetailViewModel.IsPhotoPickerButtonEnabled = true;
            }
        }

        public async void LoadImage()
        {
            // No Url means no stored photo, so the placeholder stays and IsBusy is left unchanged.
            if (string.IsNullOrEmpty(itemDetailViewModel.Item.Url))
            {
                return;
            }

            itemDetailViewModel.IsBusy = true;
            // For example, a Url of "a.jpg" gives BaseAddress followed by "/images/a.jpg".
            Uri photoUri = new Uri($"{DataStore.BaseAddress}/images/{itemDetailViewModel.Item.Url}");
            // The remote image is shown at once, while the bytes are downloaded separately for the
            // tap and the save.
            placeholderImage.Source = ImageSource.FromUri(photoUri);

            try
            {
                WebClient webClient = new WebClient();
                photoInBytes = await webClient.DownloadDataTaskAsync(photoUri);
                if (photoInBytes != null && photoInBytes.Length != 0)
                {
                    // Only a non-empty download blocks picking, so the photo must be removed
                    // before another is chosen.
                    itemDetailViewModel.IsPhotoPickerButtonEnabled = false;
                }                
            }
            catch (Exception ex)
            {
                // Display error message to user.
                DependencyService.Get<IMessage>().LongAlert(ex.Message);
            }

            // Reached after both success and failure, because the catch above handles every
            // exception.
            itemDetailViewModel.IsBusy = false;
        }
    }
}
