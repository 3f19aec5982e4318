/*
 * Lets the user compose a new ad. A photo is chosen through the platform picker service, kept as a
 * byte array, shown in the placeholder image, and opened full screen when the image is tapped.
 * Save checks the title, description and photo size, then passes the bytes to the view model along
 * with a callback that closes this modal page when saving completes. The picker button stays
 * disabled while a pick is running or a photo is held. It is enabled again when the photo is
 * removed or the picker returns nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Barter.Services;
using Barter.Models;
using Barter.ViewModels;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : ContentPage
    {
        /// <summary>
        /// Null means no photo is attached. PickPhoto_Clicked sets it and RemovePhoto_Clicked
        /// clears it.
        /// </summary>
        private byte[] photoInBytes;
        public NewItemViewModel newItemViewModel;

        public NewItemPage()
        {
            InitializeComponent();

            BindingContext = newItemViewModel = new NewItemViewModel();
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                if(photoInBytes != null)
                {
                    // Each tap wraps the bytes in a new stream positioned at zero.
                    Navigation.PushModalAsync(new NavigationPage(new PhotoPage(new MemoryStream(photoInBytes), "New Ad")));
                }
            };
            placeholderImage.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // The limit is 5 × 1024² = 5,242,880 bytes, and a missing photo passes this check.
            if (string.IsNullOrEmpty(newItemViewModel.Title) || string.IsNullOrEmpty(newItemViewModel.Description) || (photoInBytes != null && photoInBytes.Length > 5 * Math.Pow(1024, 2)))
            {
                await DisplayAlert("Invalid Ad", "Fill out all required fields and make sure image size is not greater than 5 MB.", "Ok");
            }
            else
            {
                ItemCallback.TaskCompletedCallBack taskCompletedCallBack = new ItemCallback.TaskCompletedCallBack(SaveCompletedCallback);
                newItemViewModel.SaveNewItem(photoInBytes, taskCompletedCallBack);
            }
        }

        private async void SaveCompletedCallback()
        {
            await Navigation.PopModalAsync();
        }

        private void RemovePhoto_Clicked(object sender, EventArgs e)
        {
            placeholderImage.Source = ImageSource.FromFile("placeholder_image.png");
            newItemViewModel.IsPhotoPickerButtonEnabled = true;
            photoInBytes = null;
        }
        
        private async void PickPhoto_Clicked(object sender, EventArgs e)
        {
            newItemViewModel.IsPhotoPickerButtonEnabled = false;
            Stream photoStream = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
            if (photoStream != null)
            {
                using (photoStream)
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    photoStream.CopyTo(memoryStream);
                    // The image source's factory builds a new stream over these bytes each time it
                    // loads, so the picker stream can be disposed here.
                    photoInBytes = memoryStream.ToArray();
                    Image image = new Image
                    {
                        Source = ImageSource.FromStream(() => { return new MemoryStream(photoInBytes); }),
                        BackgroundColor = Color.Gray
                    };
                    placeholderImage.Source = image.Source;
                }
            }
            else
            {
                // No photo came back, so the user may try picking again.
                newItemViewModel.IsPhotoPickerButtonEnabled = true;
            }
        }
    }
}
