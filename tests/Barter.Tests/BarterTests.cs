using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Barter.Tests
{
    public class BarterTests
    {
        const string Picker = "choose \"Select an item to barter\" ";

        [Fact]
        public void UsersNearEachOtherLikeEachOthersItemsAndBothGetAMatchMail()
        {
            using var server = new Server();
            var a = server.AddUser("a@example.com", "password1");
            var b = server.AddUser("b@example.com", "password1");
            var d = server.AddUser("d@example.com", "password1");
            var far = server.AddUser("far@example.com", "password1", position: "43.6532,-79.3832");
            var bike = server.AddItem(a, "Bike", 100);
            server.Upload(bike, new byte[] { 1, 2, 3 });
            server.AddItem(a, "Car", 300);
            server.AddItem(b, "Guitar", 90);
            server.AddItem(d, "Drum", 95);
            server.AddItem(far, "Far bike", 100);

            using (var phone = new Phone(server))
            {
                phone.SignIn("b@example.com", "password1");
                Assert.Contains("Picker \"Select an item to barter\": \n   - Guitar\n", phone.Screen);
                Assert.Contains("AdControlView, drawn by AdViewRenderer", phone.Screen);

                phone.Do(Picker + "Guitar");
                Assert.Contains($"Image: https://www.swapapp.example/images/{bike}.jpg (tap)\n", phone.Screen);
                Assert.Contains("Label: Bike\n", phone.Screen);
                Assert.Contains("Label: Value: \n", phone.Screen);
                Assert.Contains("Label: 100\n", phone.Screen);
                Assert.Contains("Label: Bike in good shape\n", phone.Screen);
                Assert.DoesNotContain("Far bike", phone.Screen);
                Assert.DoesNotContain("Car", phone.Screen);

                phone.Do("tap Image");
                Assert.Contains($"Modal: Bike\n1. Image: https://www.swapapp.example/images/{bike}.jpg\n", phone.Screen);

                phone.Do("back", "tap Like");
                Assert.Contains("Label: Drum\n", phone.Screen);
                Assert.Equal(b, (int)server.Get($"/user_like/read.php?user_id={a}&price=100&liked_user_id={b}")["UserLikes"].Single()["UserId"]);
                Assert.Empty(server.Mails());

                phone.Do("tap Dislike");
                Assert.Contains("Label: No matching items found.\n", phone.Screen);
            }

            using (var phone = new Phone(server))
            {
                phone.SignIn("b@example.com", "password1");
                Assert.Contains("Label: No matching items found.\n", phone.Do(Picker + "Guitar"));
            }

            using (var phone = new Phone(server))
            {
                phone.SignIn("a@example.com", "password1");
                phone.Do(Picker + "Bike");
                Assert.Contains("Label: Guitar\n", phone.Screen);
                phone.Do("tap Like");
            }

            var mails = server.Mails();
            Assert.Equal(2, mails.Length);
            var toA = mails.Single(m => m.StartsWith("To: a@example.com\nSubject: BarterApp Match!\n"));
            var toB = mails.Single(m => m.StartsWith("To: b@example.com\nSubject: BarterApp Match!\n"));
            foreach (var text in new[] { "Guitar", "Bike", "worth: 90", "worth: 100", "mailto: b@example.com" })
                Assert.Contains(text, toA);
            foreach (var text in new[] { "Guitar", "Bike", "worth: 90", "worth: 100", "mailto: a@example.com" })
                Assert.Contains(text, toB);
        }

        [Fact]
        public void ALikeOfAnItemWhoseOwnerDislikedMineSendsNoMail()
        {
            using var server = new Server();
            var a = server.AddUser("a@example.com", "password1");
            var b = server.AddUser("b@example.com", "password1");
            server.AddItem(a, "Bike", 100);
            server.AddItem(b, "Guitar", 90);

            using (var phone = new Phone(server))
            {
                phone.SignIn("b@example.com", "password1");
                phone.Do(Picker + "Guitar", "tap Dislike");
            }

            using (var phone = new Phone(server))
            {
                phone.SignIn("a@example.com", "password1");
                phone.Do(Picker + "Bike", "tap Like");
                Assert.Contains("Label: No matching items found.\n", phone.Screen);
            }

            Assert.Empty(server.Mails());
        }

        [Fact]
        public void ReviewingTheLastItemShowsTheNextBatch()
        {
            using var server = new Server();
            var a = server.AddUser("a@example.com", "password1");
            var b = server.AddUser("b@example.com", "password1");
            server.AddItem(a, "Bike", 100);
            server.AddItem(b, "Guitar", 90);
            using var phone = new Phone(server);
            phone.SignIn("b@example.com", "password1");
            phone.Do(Picker + "Guitar");
            Assert.Contains("Label: Bike\n", phone.Screen);

            // A liked ad of b's that this phone has not loaded yet: the match can't be told, and the app goes on.
            var flute = server.AddItem(b, "Flute", 92);
            server.Post("/user_like/create.php", new Dictionary<string, string> { ["user_id"] = a.ToString(), ["item_id"] = flute.ToString() });
            server.AddItem(a, "Scooter", 95);
            phone.Do("tap Like");
            Assert.DoesNotMatch("(?m)^! ", phone.Screen);
            Assert.Contains("Label: Scooter\n", phone.Screen);

            server.AddItem(a, "Skates", 85);
            phone.Do("tap Dislike");
            Assert.Contains("Label: Skates\n", phone.Screen);
        }

        [Fact]
        public void ADeletedAdLeavesThePicker()
        {
            using var server = new Server();
            var me = server.AddUser("first@example.com", "password1");
            server.AddItem(me, "Guitar", 90);
            server.AddItem(me, "Violin", 95);
            using var phone = Phone.SignedIn(server, "first@example.com", "Barter");
            Assert.Contains("   - Violin\n", phone.Screen);

            phone.Do("tab My Ads", "choose ListView Violin", "tool Delete", "answer yes", "tab Barter");
            Assert.Contains("   - Guitar\n", phone.Screen);
            Assert.DoesNotContain("Violin", phone.Screen);
        }

        [Fact]
        public void APhoneThatWritesDecimalCommasSendsNumbersThatTheServerReads()
        {
            using var server = new Server();
            var other = server.AddUser("other@example.com", "password1");
            server.AddItem(other, "Guitar", 12);
            using var phone = new Phone(server, language: "fr_FR.UTF-8");

            phone.Do("tab Sign up", "type \"Your email goes here.\" first@example.com", "tap Confirm Email");
            phone.Do($"type \"The confirmation code goes here.\" {server.LastCode()}", "type \"Create an 8-character minimum password here.\" password1",
                     "type \"Confirm your password here.\" password1", "tap Sign up");
            var user = server.User("first@example.com");
            Assert.Equal(45.5017, (double)user["Latitude"]);
            Assert.Equal(-73.5673, (double)user["Longitude"]);

            phone.SignIn("first@example.com", "password1");
            phone.Do("tab My Ads", "tool Add", "type \"Name your item here.\" Lamp", "type 5 12,5", "type Editor A desk lamp", "tool Save");
            Assert.Equal(12.5, (double)server.Items((int)user["Id"]).Single()["Price"]);

            phone.Do("tab Barter", Picker + "Lamp");
            Assert.Contains("Label: Guitar\n", phone.Screen);
        }
    }
}
