/*
 * Shape of the JSON response bodies from the data service. Each DataStore read takes only the
 * property it needs.
 */
using System.Collections.Generic;

namespace Barter.Models
{
    public class RootObject
    {
        public List<Item> Items { get; set; }
        public User User { get; set; }
        public IEnumerable<UserLike> UserLikes { get; set; }
        public IEnumerable<UserItem> UserItems { get; set; }
        /// <summary>
        /// ItemId is a plain int, so a body without an item id deserializes to 0.
        /// </summary>
        public int ItemId { get; set; }
        public string Message { get; set; }
    }
}
