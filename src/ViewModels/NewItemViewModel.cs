/*
 * Collects the fields for a new ad and hands them off through MessagingCenter. SaveNewItem builds
 * an Item stamped with the current time, sets IsBusy and sends an "AddItem" message; the
 * ItemsViewModel subscriber stores the ad and invokes the completion delegate, which clears IsBusy
 * and calls the page's callback.
 */
using Barter.Models;
using System;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class NewItemViewModel : BaseViewModel
    {
        bool isBusy;
        bool isPhotoPickerButtonEnabled = true;
        ItemCallback.TaskCompletedCallBack callback;

        /// <summary>
        /// Private backing properties for the public Title, Description and Price below.
        /// </summary>
        string title {get; set; }
        string description { get; set; }
        double price { get; set; }

        public void SaveNewItem(byte[] fileInBytes, ItemCallback.TaskCompletedCallBack callback)
        {
            // Id is not set here; the ItemsViewModel handler fills it in from the store's
            // response.
            var newItem = new Item
            {
                Title = title,
                Price = price,
                Description = description,
                CreationDate = DateTime.Now,
                Image = fileInBytes
            };

            IsBusy = true;
            // Stored before sending, because the completion delegate reads this field when the
            // subscriber finishes.
            this.callback = callback;

            var itemCallback = new ItemCallback.TaskCompletedCallBack(AddCompletedCallback);

            MessagingCenter.Send(this, "AddItem", new ItemCallback(newItem, itemCallback));
        }

        private void AddCompletedCallback()
        {
            IsBusy = false;
            callback();
        }

        /// <summary>
        /// Hides BaseViewModel.Title, so this binds to the ad's title and leaves the base page
        /// title unchanged.
        /// </summary>
        public new string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public double Price
        {
            get { return price; }
            set
            {
                price = value;
                OnPropertyChanged(nameof(Price));
            }
        }

        public bool IsPhotoPickerButtonEnabled
        {
            get => isPhotoPickerButtonEnabled;
            set
            {
                isPhotoPickerButtonEnabled = value;
                OnPropertyChanged(nameof(IsPhotoPickerButtonEnabled));
            }
        }

        /// <summary>
        /// Hides BaseViewModel.IsBusy; SaveNewItem and AddCompletedCallback both set this field.
        /// </summary>
        public new bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
    }
}
