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
                Assert.Contains($"Image: http://www.swapapp.example/images/{bike}.jpg (tap)\n", phone.Screen);
                Assert.Contains("Label: Bike\n", phone.Screen);
                Assert.Contains("Label: Value: \n", phone.Screen);
                Assert.Contains("Label: 100\n", phone.Screen);
                Assert.Contains("Label: Bike in good shape\n", phone.Screen);
                Assert.DoesNotContain("Far bike", phone.Screen);
                Assert.DoesNotContain("Car", phone.Screen);

                phone.Do("tap Image");
                Assert.Contains($"Modal: Bike\n1. Image: http://www.swapapp.example/images/{bike}.jpg\n", phone.Screen);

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
    }
}
