/*
 * Links an item to a user id. DataStore returns lists of these for the profile-matching query.
 */
namespace Barter.Models
{
    public class UserItem
    {
        public UserItem()
        {
        }

        public UserItem(int userId, Item item)
        {
            UserId = userId;
            Item = item;
        }

        public int UserId { get; set; }
        public Item Item { get; set; }
    }
}
