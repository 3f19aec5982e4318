/*
 * Holds an existing ad for the detail page and pushes edits out through MessagingCenter.
 * UpdateItem edits Item in place, sets IsBusy and sends an "UpdateItem" message carrying the item
 * and a completion delegate; the ItemsViewModel subscriber saves it and invokes that delegate,
 * which clears IsBusy and then calls the page's callback.
 */
using Barter.Models;
using Barter.Services;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        bool isBusy;
        bool isPhotoPickerButtonEnabled = true;
        /// <summary>
        /// The caller's completion, stored by UpdateItem and called from UpdateCompletedCallback
        /// once the subscriber finishes.
        /// </summary>
        ItemCallback.TaskCompletedCallBack callback;

        public Item Item { get; set; }

        public ItemDetailViewModel(Item item = null)
        {
            Title = item?.Title;
            Item = item;

            // Execute is empty for both commands; they only supply a canExecute that turns false
            // while IsBusy is set.
            UpdateCommand = new RelayCommand(
                    execute: () => { },
                    canExecute: () => !IsBusy,
                    PropertyListener: this);

            DeleteCommand = new RelayCommand(
                    execute: () => { },
                    canExecute: () => !IsBusy,
                    PropertyListener: this);
        }

        public RelayCommand UpdateCommand { get; set; }
        public RelayCommand DeleteCommand { get; set; }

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
        /// Hides BaseViewModel.IsBusy, so the commands' canExecute reads this field.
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

        /// <summary>
        /// Clears the busy flag before handing control back to the caller's callback.
        /// </summary>
        private void UpdateCompletedCallback()
        {
            IsBusy = false;
            callback();
        }

        public string CreationDate => Item.CreationDate.ToLongDateString();

        /// <summary>
        /// One month after creation, matching the cutoff ItemsViewModel uses to delete expired ads;
        /// AddMonths clamps to month end, so 31 January gives 28 or 29 February.
        /// </summary>
        public string ExpiryDate => Item.CreationDate.AddMonths(1).ToLongDateString();

        public void UpdateItem(string title, double price, string description, byte[] photoInBytes, ItemCallback.TaskCompletedCallBack callback)
        {
            // Stored before sending, because the completion delegate sent below reads this field
            // when the subscriber finishes.
            this.callback = callback;

            Item.Title = title;
            Item.Price = price;
            Item.Description = description;
            Item.Image = photoInBytes;
            IsBusy = true;

            var itemCallback = new ItemCallback.TaskCompletedCallBack(UpdateCompletedCallback);

            // The payload wraps the same Item instance that was just edited, so the subscriber
            // saves these new values.
            MessagingCenter.Send(this, "UpdateItem", new ItemCallback(Item, itemCallback));
        }
    }
}
