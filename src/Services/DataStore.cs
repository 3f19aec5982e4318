/*
 * Client for the app's HTTP backend. Each method builds a request on one shared HttpClient and
 * reduces the outcome to a simple value. Writes serialize a string-to-string dictionary to JSON
 * and POST it. Reads GET a query-string URL and deserialize the body into RootObject, keeping the
 * one property they need. Exceptions inside each try block are caught and shown through the
 * IMessage dependency service's LongAlert, and the method then returns false, null or an empty
 * list.
 */
using Barter.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Timers;

namespace Barter.Services
{
    public class DataStore : IDataStore
    {
        /// <summary>
        /// Read only when a DataStore is constructed, so changing it afterwards does not redirect
        /// existing instances.
        /// </summary>
        public static string BaseAddress = "https://www.swapapp.example";

        /// <summary>
        /// One client per DataStore, reused for every request. The relative paths below resolve
        /// against its BaseAddress.
        /// </summary>
        private readonly HttpClient httpClient;

        public DataStore()
        {
            httpClient = new HttpClient { BaseAddress = new Uri(BaseAddress) };
            // Every request from this client asks for a JSON response.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }


        /// <summary>
        /// Posts a new user and reports success from the HTTP status alone. No Id is sent. A
        /// failing status returns false without an alert, unlike the read methods.
        /// </summary>
        public async Task<bool> AddUserAsync(User user)
        {
            try
            {
                // Every value is sent as a string. Null text becomes an empty string, so each key
                // is always present. Invariant culture sends a distance of 2.5 as "2.5" on any
                // device. Convert.ToString turns a null Latitude or Longitude into an empty
                // string. Pro becomes "1" or "0".
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "email", user.Email ?? string.Empty },
                    { "hashcode", user.Hashcode ?? string.Empty },
                    { "salt", user.Salt ?? string.Empty },
                    { "distance", user.Distance.ToString(CultureInfo.InvariantCulture) },
                    { "latitude", Convert.ToString(user.Latitude, CultureInfo.InvariantCulture) },
                    { "longitude", Convert.ToString(user.Longitude, CultureInfo.InvariantCulture) },
                    { "pro", user.Pro ? @"1" : @"0" }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/user/create.php", httpContent);

                // Awaiting Task.FromResult just yields the value; only a 2xx status gives true.
                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                // Any exception raised while building or sending the request ends here and falls
                // through to return false.
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Creates an item for the user. It returns the ItemId read from the response, or null when
        /// the request throws, the status is not a success, or the body deserializes to null.
        /// </summary>
        public async Task<int?> AddUserItemAsync(int userId, Item item)
        {
            int? itemId = null;

            try
            {
                // The payload carries user_id but not the item's own Id. creation_date keeps only
                // year, month and day in yyyy-MM-dd form, so the time of day is dropped.
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "user_id", userId.ToString() },
                    { "title", item.Title ?? string.Empty },
                    { "description", item.Description ?? string.Empty },
                    { "price", item.Price.ToString(CultureInfo.InvariantCulture) },
                    { "url", item.Url ?? string.Empty },
                    { "creation_date", item.CreationDate.ToString("yyyy-MM-dd") }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/item/create.php", httpContent);

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error saving data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent content = response.Content)
                    {
                        // The body is read synchronously through Result before the using block
                        // disposes the content.
                        string json = content.ReadAsStringAsync().Result;

                        RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(json);

                        if (rootObject != null)
                        {
                            // A body without an item id still yields 0 here, not null, because
                            // RootObject.ItemId is a plain int.
                            itemId = rootObject.ItemId;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(itemId);
        }

        /// <summary>
        /// Sends a review for an item. Like true posts to the like endpoint, false posts to the
        /// dislike endpoint, and null sends nothing and counts as success.
        /// </summary>
        public async Task<bool> AddUserReviewAsync(int userId, ItemReview itemReview)
        {
            try
            {
                // The review needs a UserItem with a non-null Item. Otherwise the resulting
                // NullReferenceException is caught and the method returns false.
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "user_id", userId.ToString() },
                    { "item_id", itemReview.UserItem.Item.Id.ToString() }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = null;

                if (itemReview.Like.HasValue)
                {
                    if (itemReview.Like.Value)
                    {
                        response = await httpClient.PostAsync("/user_like/create.php", httpContent);
                    }
                    else
                    {
                        response = await httpClient.PostAsync("/user_dislike/create.php", httpContent);
                    }
                }

                // response stays null only when Like had no value, which is why that case returns
                // true.
                return await Task.FromResult(response != null ? response.IsSuccessStatusCode : true);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Deletes an item by id. Success is judged only by the status code, and a failing status
        /// gives no alert.
        /// </summary>
        public async Task<bool> DeleteItemAsync(int itemId)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "item_id", itemId.ToString() }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/item/delete.php", httpContent);

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Deletes a user by id. Success is judged only by the status code, and a failing status
        /// gives no alert.
        /// </summary>
        public async Task<bool> DeleteUserAsync(int userId)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "user_id", userId.ToString() }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/user/delete.php", httpContent);

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Fetches a user's items. It starts from an empty list, so callers get an empty sequence,
        /// not null, on an error status, an exception or a body without Items.
        /// </summary>
        public async Task<IEnumerable<Item>> GetItemsAsync(int userId)
        {
            IEnumerable<Item> items = new List<Item>();

            try
            {
                // GetAsync(...).Result waits synchronously. A request failure thrown this way
                // arrives wrapped in an AggregateException, which the catch below still handles.
                HttpResponseMessage response = httpClient.GetAsync(string.Format("/item/read.php?user_id={0}", userId)).Result;

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error fetching data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent content = response.Content)
                    {
                        string json = content.ReadAsStringAsync().Result;

                        RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(json);

                        if ((rootObject != null) && (rootObject.Items != null))
                        {
                            items = rootObject.Items;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(items);
        }

        /// <summary>
        /// Queries user items by user id, price and bounding box, with the same empty-list fallback
        /// as GetItemsAsync.
        /// </summary>
        public async Task<IEnumerable<UserItem>> GetItemsThatMatchProfileAsync(int userId, double price, GeoBoundingBox geoBoundingBox)
        {
            IEnumerable<UserItem> userItems = new List<UserItem>();

            try
            {
                // Invariant culture keeps decimal points as dots, so a latitude of 51.55 is never
                // sent as 51,55. A null box bound is formatted as an empty query value.
                HttpResponseMessage response = httpClient.GetAsync(string.Format(CultureInfo.InvariantCulture, "/user_item/read.php?user_id={0}&price={1}&min_lat={2}&max_lat={3}&min_lon={4}&max_lon={5}",
                                                                                  userId,
                                                                                  price,
                                                                                  geoBoundingBox.MinLatitude,
                                                                                  geoBoundingBox.MaxLatitude,
                                                                                  geoBoundingBox.MinLongitude,
                                                                                  geoBoundingBox.MaxLongitude)).Result;

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error fetching data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent content = response.Content)
                    {
                        string json = content.ReadAsStringAsync().Result;

                        RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(json);

                        if ((rootObject != null) && (rootObject.UserItems != null))
                        {
                            userItems = rootObject.UserItems;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().LongAlert(ex.Message);
            }

            return await Task.FromResult(userItems);
        }

        /// <summary>
        /// Reads UserLikes filtered by user id, price and liked user id, with the same empty-list
        /// fallback as GetItemsAsync.
        /// </summary>
        public async Task<IEnumerable<UserLike>> GetItemsUserLikesAsync(int userId, double price, int likedUserId)
        {
            IEnumerable<UserLike> userLikes = new List<UserLike>();

            try
            {
                HttpResponseMessage response = httpClient.GetAsync(string.Format(CultureInfo.InvariantCulture, "/user_like/read.php?user_id={0}&price={1}&liked_user_id={2}",
                                                                                  userId, price, likedUserId)).Result;

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error fetching data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent content = response.Content)
                    {
                        string json = content.ReadAsStringAsync().Result;

                        RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(json);

                        if ((rootObject != null) && (rootObject.UserLikes != null))
                        {
                            userLikes = rootObject.UserLikes;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(userLikes);
        }

        /// <summary>
        /// Looks a user up by email. It returns null on an error status, an exception, or a body
        /// without a User.
        /// </summary>
        public async Task<User> GetUserAsync(string email)
        {
            User user = null;

            try
            {
                // The email is escaped for the query string, so a plus sign becomes %2B instead of
                // being read as a space. A null email is sent as an empty value.
                HttpResponseMessage response = httpClient.GetAsync(string.Format("/user/read.php?email={0}", Uri.EscapeDataString(email ?? string.Empty))).Result;

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error fetching data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent content = response.Content)
                    {
                        string json = content.ReadAsStringAsync().Result;

                        RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(json);

                        if (rootObject != null)
                        {
                            user = rootObject.User;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(user);
        }

        /// <summary>
        /// Sends the same fields as AddUserItemAsync, keyed by item_id instead of user_id. A
        /// failing status returns false without an alert.
        /// </summary>
        public async Task<bool> UpdateItemAsync(Item item)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "item_id", item.Id.ToString() },
                    { "title", item.Title ?? string.Empty },
                    { "description", item.Description ?? string.Empty },
                    { "price", item.Price.ToString(CultureInfo.InvariantCulture) },
                    { "url", item.Url ?? string.Empty },
                    { "creation_date", item.CreationDate.ToString("yyyy-MM-dd") }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/item/update.php", httpContent);

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Sends the same fields as AddUserAsync plus user_id. Null location values again become
        /// empty strings.
        /// </summary>
        public async Task<bool> UpdateUserAsync(User user)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "user_id", user.Id.ToString() },
                    { "email", user.Email ?? string.Empty },
                    { "hashcode", user.Hashcode ?? string.Empty },
                    { "salt", user.Salt ?? string.Empty },
                    { "distance", user.Distance.ToString(CultureInfo.InvariantCulture) },
                    { "latitude", Convert.ToString(user.Latitude, CultureInfo.InvariantCulture) },
                    { "longitude", Convert.ToString(user.Longitude, CultureInfo.InvariantCulture) },
                    { "pro", user.Pro ? @"1" : @"0" }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/user/update.php", httpContent);

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Posts raw bytes for an item. A null array sends nothing and returns true. Only an error
        /// status or an exception gives false.
        /// </summary>
        public async Task<bool> UploadFileAsync(int itemId, byte[] fileInBytes, string fileFormat)
        {
            try
            {
                if (fileInBytes == null)
                    return true;

                HttpContent content = new ByteArrayContent(fileInBytes);

                // The item id and the escaped format go in the query string. The body holds only
                // the bytes, and no content type is set here.
                HttpResponseMessage response = await httpClient.PostAsync(string.Format("/file/upload.php?item_id={0}&format={1}", itemId, Uri.EscapeDataString(fileFormat ?? string.Empty)),
                                                                          content);

                if (!response.IsSuccessStatusCode)
                {
                    DependencyService.Get<IMessage>().LongAlert(string.Format(@"Error uploading data. Server returned status code: {0}",
                                                                              response.StatusCode));
                }
                else
                {
                    using (HttpContent c = response.Content)
                    {
                        string json = c.ReadAsStringAsync().Result;
                    }
                }

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Asks the backend to send an email built from the three fields, with null fields sent as
        /// empty strings. The result reflects the HTTP status only.
        /// </summary>
        public async Task<bool> SendEmailAsync(string to, string subject, string content)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "to", to ?? string.Empty },
                    { "subject", subject ?? string.Empty },
                    { "content", content ?? string.Empty }
                });

                var httpContent = new StringContent(payload, Encoding.Default, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync("/email/send.php", httpContent);

                string json;

                using (HttpContent c = response.Content)
                {
                    json = c.ReadAsStringAsync().Result;
                }

                return await Task.FromResult(response.IsSuccessStatusCode);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().LongAlert(e.Message);
            }

            return await Task.FromResult(false);
        }
    }
}
