/*
 * Records a like of an item id by a user identified by both id and email. DataStore reads lists of
 * these from the service.
 */
namespace Barter.Models
{
    public class UserLike
    {
        public UserLike()
        {
        }

        public UserLike(int userId, string email, int itemId)
        {
            UserId = userId;
            Email = email;
            ItemId = itemId;
        }

        public int UserId { get; set; }
        public string Email { get; set; }
        public int ItemId { get; set; }
    }
}
