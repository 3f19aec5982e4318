/*
 * Declares the asynchronous data-access contract for items, users, reviews, file uploads and
 * email. Most writes report success as a bool, item listings are keyed by a user id, and a user is
 * looked up by email.
 */
using Barter.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Barter.Services
{
    public interface IDataStore
    {
        Task<bool> UpdateItemAsync(Item item);
        Task<bool> DeleteItemAsync(int itemId);
        Task<IEnumerable<Item>> GetItemsAsync(int userId);

        Task<IEnumerable<UserItem>> GetItemsThatMatchProfileAsync(int userId, double price, GeoBoundingBox geoBoundingBox);
        Task<IEnumerable<UserLike>> GetItemsUserLikesAsync(int userId, double price, int likedUserId);

        Task<bool> AddUserAsync(User user);
        Task<bool> UpdateUserAsync(User user);
        Task<bool> DeleteUserAsync(int userId);
        Task<User> GetUserAsync(string email);

        Task<bool> AddUserReviewAsync(int userId, ItemReview itemReview);

        /// <summary>
        /// Returns a nullable int rather than a bool, so the result can carry an id or none.
        /// </summary>
        Task<int?> AddUserItemAsync(int userId, Item item);
        Task<bool> UploadFileAsync(int itemId, byte[] fileInBytes, string fileFormat);

        Task<bool> SendEmailAsync(string to, string subject, string content);
    }
}
