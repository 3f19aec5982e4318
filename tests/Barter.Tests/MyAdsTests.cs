/*
 * Drives the My Ads screens end to end through a scripted Phone connected to an in-process Server,
 * and checks both the rendered screen text and the items the server stores. Each test creates its
 * own Server and signed-in Phone with using declarations, so both are disposed when the test ends
 * and no state carries over to the next test. Screen checks look for substrings of phone.Screen,
 * so an expected string that ends in a newline pins a whole line rather than just its start. The
 * tests cover creating, editing, deleting, validation, expiry by age and the per-user ad limit.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Barter.Tests
{
    public class MyAdsTests
    {
        /// <summary>
        /// Asserted on the list, on the new-ad form and in the edit modal, so the banner has to
        /// stay on screen through every navigation step.
        /// </summary>
        const string Banner = "AdControlView, drawn by AdViewRenderer: smart banner";

        /// <summary>
        /// Writes size bytes to picture.jpg in a fresh folder and returns the path. The cast to
        /// byte keeps only the low eight bits, so the values run 0 to 255 and then wrap, with index
        /// 256 giving 0 again. The known content lets a test compare the uploaded file byte for
        /// byte with the server's copy.
        /// </summary>
        static string Picture(int size)
        {
            var path = Path.Combine(Build.NewFolder(), "picture.jpg");
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void AUserPostsAnAdWithAPhotoThenUpdatesAndDeletesIt()
        {
            using var server = new Server();
            var userId = server.AddUser("first@example.com", "password1");
            using var phone = Phone.SignedIn(server, "first@example.com", "My Ads");
            // At 3000 bytes this picture is well below the size that the validation test refuses.
            var picture = Picture(3000);
            Assert.Contains(Banner, phone.Screen);

            // Fills the new form. The title entry is addressed by its quoted placeholder text, and
            // the second type step sets the value that the list later shows after the title.
            phone.Do("tool Add", "type \"Name your item here.\" Bike", "type 5 100", "type Editor A red bike", "tap Pick Photo");
            Assert.Contains("Chooser: Select Picture (image/*)", phone.Screen);
            phone.Do("pick " + picture);
            // After a pick, the image comes from a stream and Pick Photo is disabled until Remove
            // Photo is used, so an ad holds at most one photo.
            Assert.Contains("Image: a picture from a stream (tap)\n", phone.Screen);
            Assert.Contains("Button: Pick Photo (disabled)\n", phone.Screen);
            Assert.Contains("Button: Remove Photo\n", phone.Screen);
            Assert.Contains(Banner, phone.Screen);

            phone.Do("tool Save");
            Assert.Contains("Toast: Ad created successfully.", phone.Screen);
            Assert.Contains("Title: My Ads\n", phone.Screen);
            Assert.Contains("   - Bike | 100\n", phone.Screen);
            // Single() also proves that exactly one item was stored. The photo's Url is the item
            // Id plus ".jpg", and the file in server.Images must match the picked bytes exactly.
            var item = server.Items(userId).Single();
            Assert.Equal($"{item["Id"]}.jpg", (string)item["Url"]);
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(server.Images, (string)item["Url"])));

            // The list shows new data only after a refresh. Choosing a row opens the edit modal,
            // where the image now loads from the server URL instead of the stream.
            phone.Do("refresh", "choose ListView Bike");
            Assert.Contains("Modal: Bike\n", phone.Screen);
            Assert.Contains("Entry \"0\": 100\n", phone.Screen);
            Assert.Contains("Editor: A red bike\n", phone.Screen);
            Assert.Contains($"Image: https://www.swapapp.example/images/{item["Url"]} (tap)\n", phone.Screen);
            Assert.Contains("Button: Remove Photo\n", phone.Screen);
            // The two date labels are today and the same day one month later, both in long date
            // format.
            Assert.Contains("Label: " + DateTime.Today.ToLongDateString() + "\n", phone.Screen);
            Assert.Contains("Label: " + DateTime.Today.AddMonths(1).ToLongDateString() + "\n", phone.Screen);
            Assert.Contains(Banner, phone.Screen);

            // Tapping the image opens a second modal that shows the picture on its own.
            phone.Do("tap Image");
            Assert.Contains("Modal: Bike\n1. Image: a picture from a stream\n", phone.Screen);

            // "back" closes the picture modal and returns to the edit modal, whose fields are then
            // changed before Update.
            phone.Do("back", "type \"Name your item here.\" Red bike", "type 5 120", "tool Update");
            Assert.Contains("Toast: Ad updated successfully.", phone.Screen);
            Assert.Contains("   - Red bike | 120\n", phone.Screen);
            Assert.Equal("Red bike", (string)server.Items(userId).Single()["Title"]);

            phone.Do("choose ListView Red bike", "tool Delete");
            Assert.Contains("Alert: Delete Ad:", phone.Screen);
            // Answering no leaves the edit modal open and the item still on the server.
            phone.Do("answer no");
            Assert.Contains("Modal: Red bike\n", phone.Screen);
            Assert.Single(server.Items(userId));

            phone.Do("tool Delete", "answer yes");
            Assert.Contains("Toast: Ad deleted successfully.", phone.Screen);
            // A successful delete removes the row from the screen and the item from the server.
            Assert.DoesNotContain("Red bike", phone.Screen);
            Assert.Empty(server.Items(userId));
        }

        [Fact]
        public void AnAdWithoutAPhotoIsStoredWithoutAToast()
        {
            using var server = new Server();
            var userId = server.AddUser("first@example.com", "password1");
            using var phone = Phone.SignedIn(server, "first@example.com", "My Ads");

            // The form is saved without a photo ever being picked.
            phone.Do("tool Add", "type \"Name your item here.\" Lamp", "type 5 15", "type Editor A desk lamp", "tool Save");
            // No success toast appears when no photo was attached, yet the ad is still listed and
            // stored.
            Assert.DoesNotContain("Toast:", phone.Screen);
            Assert.Contains("   - Lamp | 15\n", phone.Screen);
            // With no photo, the stored Url is an empty string rather than an image name.
            Assert.Equal("", (string)server.Items(userId).Single()["Url"]);
        }

        [Fact]
        public void AnAdOlderThanAMonthIsDeletedAsTheListLoads()
        {
            using var server = new Server();
            var userId = server.AddUser("first@example.com", "password1");
            // An item dated one month and one day ago has to disappear as soon as the list loads.
            // Bike, added without a date, has to survive.
            server.AddItem(userId, "Old lamp", 10, DateTime.Today.AddMonths(-1).AddDays(-1));
            server.AddItem(userId, "Bike", 100);
            using var phone = Phone.SignedIn(server, "first@example.com", "My Ads");

            Assert.Contains("   - Bike | 100\n", phone.Screen);
            Assert.DoesNotContain("Old lamp", phone.Screen);
            // The old item is also gone from the server, so it was deleted and not just hidden.
            Assert.Equal("Bike", (string)server.Items(userId).Single()["Title"]);
        }

        [Fact]
        public void AnIncompleteAdOrATooLargePhotoIsNotSent()
        {
            using var server = new Server();
            var userId = server.AddUser("first@example.com", "password1");
            using var phone = Phone.SignedIn(server, "first@example.com", "My Ads");

            // A "pick" with no file behaves as a cancelled chooser: Pick Photo stays enabled and
            // no Remove Photo button appears.
            phone.Do("tool Add", "tap Pick Photo", "pick");
            Assert.Contains("Button: Pick Photo\n", phone.Screen);
            Assert.DoesNotContain("Remove Photo", phone.Screen);

            // Saving without a title is refused.
            phone.Do("type Editor A red bike", "tool Save");
            Assert.Contains("Alert: Invalid Ad:", phone.Screen);
            // A title with an empty description is refused as well.
            phone.Do("answer ok", "type \"Name your item here.\" Bike", "type Editor", "tool Save");
            Assert.Contains("Alert: Invalid Ad:", phone.Screen);
            // With title and description both valid, a photo one byte larger than 5 * 1024 * 1024
            // is still refused.
            phone.Do("answer ok", "type Editor A red bike", "tap Pick Photo", "pick " + Picture(5 * 1024 * 1024 + 1), "tool Save");
            Assert.Contains("Alert: Invalid Ad:", phone.Screen);
            Assert.Empty(server.Items(userId));

            // This item is added straight on the server, so the list shows it only after
            // "refresh".
            server.AddItem(userId, "Lamp", 15);
            // Clearing the title before Update is refused.
            phone.Do("answer ok", "back", "refresh", "choose ListView Lamp", "type \"Name your item here.\"", "tool Update");
            Assert.Contains("Alert: Invalid Ad:", phone.Screen);
            // A non-numeric value in the second entry is also refused on Update.
            phone.Do("answer ok", "type \"Name your item here.\" Desk lamp", "type 5 ten", "tool Update");
            Assert.Contains("Alert: Invalid Ad:", phone.Screen);
            // Neither refused update reached the server.
            Assert.Equal("Lamp", (string)server.Items(userId).Single()["Title"]);
        }

        [Fact]
        public void AFreeUserAtOrAboveTheLimitCannotAddAndAProUserCan()
        {
            using var server = new Server();
            var free = server.AddUser("free@example.com", "password1");
            var pro = server.AddUser("pro@example.com", "password1", pro: true);
            // The free user starts with six ads and the pro user with five, and only the free user
            // is refused.
            for (int i = 0; i < 6; i++)
                server.AddItem(free, "Free ad " + i, 10);
            for (int i = 0; i < 5; i++)
                server.AddItem(pro, "Pro ad " + i, 10);

            using (var phone = Phone.SignedIn(server, "free@example.com", "My Ads"))
                Assert.Contains("Alert: Limit reached:", phone.Do("tool Add"));

            using (var phone = Phone.SignedIn(server, "pro@example.com", "My Ads"))
                Assert.Contains("Modal: New Ad\n", phone.Do("tool Add"));
        }
    }
}
