/*
 * Data model for an account: credentials as hash and salt strings, a search distance, an optional
 * location and a pro flag. Create uses a static counter to assign local ids.
 */
namespace Barter.Models
{
    public class User
    {
        /// <summary>
        /// Shared by every user. Create assigns the current value and then increments it.
        /// </summary>
        public static int userIdCount = 1;
        /// <summary>
        /// Backing field for Distance. An instance built with the parameterless constructor, as
        /// JSON deserialization does, keeps 50 unless a value is supplied.
        /// </summary>
        private double distance = 50;

        public User()
        {
        }

        /// <summary>
        /// Leaves Id at 0, unlike Create.
        /// </summary>
        public User(string email, string hashcode, string salt, double distance, double? latitude, double? longitude, bool pro)
        {
            Email = email;
            Hashcode = hashcode;
            Salt = salt;
            Distance = distance;
            Latitude = latitude;
            Longitude = longitude;
            Pro = pro;
        }

        public static User Create(string email, string hashcode, string salt, double distance, double? latitude, double? longitude, bool pro)
        {
            User user = new User(email, hashcode, salt, distance, latitude, longitude, pro)
            {
                Id = userIdCount
            };

            userIdCount += 1;

            return user;
        }

        public int Id { get; set; }
        /// <summary>
        /// Text fields start as empty strings rather than null.
        /// </summary>
        public string Email { get; set; } = string.Empty;
        public string Hashcode { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;

        public double Distance
        {
            get
            {
                return distance;
            }
            set
            {
                distance = value;
            }
        }

        /// <summary>
        /// Latitude and Longitude are nullable so a user without a known location can still be
        /// stored; DataStore sends null as an empty string.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool Pro { get; set; }
    }
}
