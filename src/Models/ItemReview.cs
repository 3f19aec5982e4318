/*
 * Pairs a user's item with a three-state Like. DataStore posts true and false to different
 * endpoints and sends nothing for null.
 */
namespace Barter.Models
{
    public class ItemReview
    {
        public ItemReview(UserItem userItem)
        {
            UserItem = userItem;
        }

        public bool? Like { get; set; }
        public UserItem UserItem { get; }
    }
}
