/*
 * Runs the swipe-style review of other users' items: a dictionary of ItemReview objects holds the
 * current candidates, and ActiveItem points at the one on screen. LoadItemsThatMatchProfileAsync
 * fills that dictionary from the data store and picks the first candidate. The Like and Dislike
 * commands mark the active review, save it, and move to the next unreviewed entry, reloading the
 * whole batch once none is left. A saved like also checks whether the other owner likes one of
 * MyItems, and if so emails both users.
 */
using Barter.Models;
using Barter.Services;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Barter.ViewModels
{
    public class BarterViewModel : BaseViewModel
    {
        /// <summary>
        /// The signed-in user's own items; NotifyUsersOfItemMatch only reports a match when the
        /// other user liked an item whose Id is in this list.
        /// </summary>
        private List<Item> myItems;
        private Item mySelectedItem;
        /// <summary>
        /// One ItemReview per candidate, keyed by Item.Id; a review whose Like is still null has
        /// not been answered yet.
        /// </summary>
        private Dictionary<int, ItemReview> itemsReviewed;
        private Item activeItem;
        private User user;
        private bool isBusy;

        public BarterViewModel()
        {
            Title = "BarterApp";

            myItems = new List<Item>();
            itemsReviewed = new Dictionary<int, ItemReview>();

            LikeCommand = new RelayCommand(
                    execute: async () => await ExecuteLikeCommand(),
                    canExecute: () => ActiveItem != null,
                    PropertyListener: this);

            DislikeCommand = new RelayCommand(
                    execute: async () => await ExecuteDislikeCommand(),
                    canExecute: () => ActiveItem != null,
                    PropertyListener: this);
        }

        /// <summary>
        /// Computed from ActiveItem on every read, so the ActiveItem setter must raise this
        /// property's change too; an item with no Url shows the bundled placeholder file.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (ActiveItem == null || string.IsNullOrEmpty(ActiveItem.Url))
                    return ImageSource.FromFile("placeholder_image.png");

                // For example, an item Url of "a.jpg" becomes the store's BaseAddress followed by
                // "/images/a.jpg".
                var uri = Services.DataStore.BaseAddress + "/images/" + ActiveItem.Url;

                return ImageSource.FromUri(new System.Uri(uri));
            }
        }

        public Item ActiveItem
        {
            get { return activeItem; }
            set
            {
                activeItem = value;
                OnPropertyChanged(nameof(ActiveItem));
                // ImageSource has no backing field, so bindings only refresh the picture when this
                // second notification is raised.
                OnPropertyChanged(nameof(ImageSource));
            }
        }
        public Item MySelectedItem
        {
            get => mySelectedItem;
            set
            {
                mySelectedItem = value;
                OnPropertyChanged(nameof(MySelectedItem));
            }
        }
        public User User
        {
            get { return user; }
            set
            {
                user = value;
                OnPropertyChanged(nameof(User));
            }
        }
        /// <summary>
        /// Declared without new, so it hides BaseViewModel.IsBusy; bindings and code on this type
        /// read this field, not the base one.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public RelayCommand LikeCommand { get; }
        public RelayCommand DislikeCommand { get; }

        public List<Item> MyItems
        {
            get => myItems;
            set
            {
                myItems = value;
                OnPropertyChanged(nameof(MyItems));
            }
        }

        /// <summary>
        /// ActiveItem must be a key in itemsReviewed, which holds when it was set by
        /// LoadItemsThatMatchProfileAsync or by the next-item step below; otherwise the indexer
        /// throws.
        /// </summary>
        async Task<bool> ExecuteLikeCommand()
        {
            IsBusy = true;

            var itemReview = itemsReviewed[ActiveItem.Id];
            itemReview.Like = true;

            // The match lookup runs only if the store accepted the review, so a failed save sends
            // no emails.
            var reviewResult = await DataStore.AddUserReviewAsync(User.Id, itemReview);
            if (reviewResult)
            {
                var otherUserId = itemReview.UserItem.UserId;
                // The price of MySelectedItem is passed along with both user ids; the returned
                // likes are filtered again in NotifyUsersOfItemMatch.
                var itemsUsersLike = await DataStore.GetItemsUserLikesAsync(User.Id, MySelectedItem.Price, otherUserId);
                // Not awaited: emails go out while this command carries on to the next item.
                NotifyUsersOfItemMatch(itemReview, itemsUsersLike);
            }

            // Picks the first review with no answer in the dictionary's enumeration order; the
            // review just answered is skipped because its Like now has a value.
            var unreviewedItem = itemsReviewed.Select(itemReviewed => itemReviewed.Value)
                .FirstOrDefault(item => !item.Like.HasValue);

            if (unreviewedItem == null)
            {
                // Latitude and Longitude are read with .Value, so the user must have a location
                // set before the last candidate is reviewed.
                var geoBoundingBox = new GeoBoundingBox(User.Distance, User.Latitude.Value, User.Longitude.Value);

                // This reload clears itemsReviewed and sets ActiveItem to the first new candidate,
                // or to null when nothing matches, which makes both commands' canExecute false.
                await LoadItemsThatMatchProfileAsync(User.Id, MySelectedItem.Price, geoBoundingBox);
            }

            // When a reload happened, ActiveItem was already replaced by it, so keeping the
            // current value keeps the reloaded one.
            ActiveItem = unreviewedItem == null ? ActiveItem : unreviewedItem.UserItem.Item;

            IsBusy = false;

            return true;
        }

        async Task<bool> ExecuteDislikeCommand()
        {
            IsBusy = true;

            var itemReview = itemsReviewed[ActiveItem.Id];
            itemReview.Like = false;

            // Unlike a like, the save result is not checked: the command moves on whether or not
            // the store accepted the dislike.
            await DataStore.AddUserReviewAsync(User.Id, itemReview);

            var unreviewedItem = itemsReviewed.Select(itemReviewed => itemReviewed.Value)
                .FirstOrDefault(item => !item.Like.HasValue);

            if (unreviewedItem == null)
            {
                var geoBoundingBox = new GeoBoundingBox(User.Distance, User.Latitude.Value, User.Longitude.Value);

                await LoadItemsThatMatchProfileAsync(User.Id, MySelectedItem.Price, geoBoundingBox);
            }

            ActiveItem = unreviewedItem == null ? ActiveItem : unreviewedItem.UserItem.Item;

            IsBusy = false;

            return true;
        }

        /// <summary>
        /// For each returned like made by the owner of the liked item on one of MyItems, sends two
        /// mirrored HTML emails, one to each user, each showing that reader's liked item in the
        /// left column.
        /// </summary>
        private async void NotifyUsersOfItemMatch(ItemReview itemLiked, IEnumerable<UserLike> itemsUsersLike)
        {
            const string subject = "BarterApp Match!";

            foreach (var itemUserLikes in itemsUsersLike)
            {

                // Only likes from the owner of the item just liked count as a mutual match.
                if (itemLiked.UserItem.UserId != itemUserLikes.UserId) continue;

                var myItem = MyItems.FirstOrDefault(item => item.Id == itemUserLikes.ItemId);
                // The other user liked something that is not in MyItems, so no match is reported
                // for that entry.
                if (myItem == null) continue;

                // Double quotes are replaced with single quotes, then the text is HTML-encoded
                // before being placed in the table markup.
                var itemLikedTitle = WebUtility.HtmlEncode(itemLiked.UserItem.Item.Title.Replace('"', '\''));
                var itemLikedDescription = WebUtility.HtmlEncode(itemLiked.UserItem.Item.Description.Replace('"', '\''));
                var itemLikedImageUrl = WebUtility.HtmlEncode(Services.DataStore.BaseAddress + "/images/" + itemLiked.UserItem.Item.Url);

                var myItemTitle = WebUtility.HtmlEncode(myItem.Title.Replace('"', '\''));
                var myItemDescription = WebUtility.HtmlEncode(myItem.Description.Replace('"', '\''));
                var myItemImageUrl = WebUtility.HtmlEncode(Services.DataStore.BaseAddress + "/images/" + myItem.Url);

                var message = "Hello fellow barterer!<br /><br />Your item has been matched!<br /><br />" +
                    $"<table border='1' bordercolor='gray' cellpadding = '10'>" +
                    "<tr>" +
                    "<th>Item <u>you</u> liked</th>" +
                    "<th>Item <u>he</u> liked</th>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><b>{itemLikedTitle}</b></td>" +
                    $"<td><b>{myItemTitle}</b></td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><img src='{itemLikedImageUrl}' width='400' /></td>" +
                    $"<td><img src='{myItemImageUrl}' width='400' /></td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td>{itemLikedDescription}</td>" +
                    $"<td>{myItemDescription}</td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><i>What he says it's worth: {itemLiked.UserItem.Item.Price}</i></td>" +
                    $"<td><i>What you say it's worth: {myItem.Price}</i></td>" +
                    "</tr>" +
                    $"</table><br /><br />If you are interested in bartering your item for his, you can send him an email <a href='mailto: {WebUtility.HtmlEncode(itemUserLikes.Email.Trim())}'>here</a>." +
                    "<br /><br />If you did not create a BarterApp account with this email, or to report a TOS violation, please contact us <a href='mailto: admin@swapdesk.example'>here</a>.";

                // The first email goes to the current user with the other user's address in the
                // reply link.
                await DataStore.SendEmailAsync(User.Email, subject, message);

                // Same table with the columns swapped, sent to the other user with the current
                // user's address in the reply link.
                message = "Hello fellow barterer!<br /><br />Your item has been matched!<br /><br />" +
                    $"<table border='1' bordercolor='gray' cellpadding = '10'>" +
                    "<tr>" +
                    "<th>Item <u>you</u> liked</th>" +
                    "<th>Item <u>he</u> liked</th>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><b>{myItemTitle}</b></td>" +
                    $"<td><b>{itemLikedTitle}</b></td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><img src='{myItemImageUrl}' width='400' /></td>" +
                    $"<td><img src='{itemLikedImageUrl}' width='400' /></td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td>{myItemDescription}</td>" +
                    $"<td>{itemLikedDescription}</td>" +
                    "</tr>" +
                    "<tr>" +
                    $"<td><i>What he says it's worth: {myItem.Price}</i></td>" +
                    $"<td><i>What you say it's worth: {itemLiked.UserItem.Item.Price}</i></td>" +
                    "</tr>" +
                    $"</table><br /><br />If you are interested in bartering your item for his, you can send him an email <a href='mailto: {WebUtility.HtmlEncode(User.Email.Trim())}'>here</a>." +
                    "<br /><br />If you did not create a BarterApp account with this email, or to report a TOS violation, please contact us <a href='mailto: admin@swapdesk.example'>here</a>.";

                await DataStore.SendEmailAsync(itemUserLikes.Email, subject, message);
            }
        }

        /// <summary>
        /// Replaces the whole candidate batch: the old reviews are dropped before the fetch, so
        /// answered and unanswered reviews from the previous batch are both gone.
        /// </summary>
        public async Task LoadItemsThatMatchProfileAsync(int userId, double price, GeoBoundingBox geoBoundingBox)
        {
            itemsReviewed.Clear();

            var itemsThatMatchProfile = await DataStore.GetItemsThatMatchProfileAsync(userId, price, geoBoundingBox);
            foreach (var userItem in itemsThatMatchProfile)
            {
                var itemReview = new ItemReview(userItem);

                // TryAdd keeps the first entry when two returned items share an Id, so a duplicate
                // does not throw.
                itemsReviewed.TryAdd(userItem.Item.Id, itemReview);
            }

            // An empty result leaves ActiveItem null, which disables Like and Dislike.
            var firstEntry = itemsReviewed.Count > 0 ? itemsReviewed.First().Value : null;

            ActiveItem = firstEntry != null ? firstEntry.UserItem.Item : null;
        }

        public void ResetViewModel()
        {
            // MyItems is emptied in place, so no MyItems change notification is raised, while User
            // and ActiveItem are set to null through their setters.
            MyItems.Clear();
            MySelectedItem = null;
            itemsReviewed.Clear();
            User = null;
            ActiveItem = null;
        }
    }
}
