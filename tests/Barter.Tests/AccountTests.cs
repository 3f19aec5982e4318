using System.Collections.Generic;
using Xunit;

namespace Barter.Tests
{
    public class AccountTests
    {
        [Fact]
        public void ThePositionShowsWithItsCardinalPointsAndRefreshesFromTheGps()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");

            using (var phone = Phone.SignedIn(server, "first@example.com", "My Account", "48.8566,2.3522"))
            {
                foreach (var text in new[] { "45.5017", "N", "73.5673", "W" })
                    Assert.Contains($"Label: {text}\n", phone.Screen);
                phone.Do("tap Refresh Geolocation");
                foreach (var text in new[] { "48.8566", "N", "2.3522", "E" })
                    Assert.Contains($"Label: {text}\n", phone.Screen);
            }

            using (var phone = Phone.SignedIn(server, "first@example.com", "My Account", position: null))
                Assert.Contains("Alert: Location Services:", phone.Do("tap Refresh Geolocation"));
        }

        [Fact]
        public void AUserChangesTheAddressWithTheCodeMailedToIt()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            server.AddUser("taken@example.com", "password1");
            using var phone = Phone.SignedIn(server, "first@example.com", "My Account");

            phone.Do("tap Change Email", "type first@example.com taken@example.com", "tap Confirm Email");
            Assert.Contains("Toast: That email is taken. Try another one.", phone.Screen);
            phone.Do("type first@example.com new@", "tap Confirm Email");
            Assert.Contains("Toast: Invalid email. Try another one.", phone.Screen);
            Assert.Empty(server.Mails());

            phone.Do("type first@example.com new@example.com", "tap Confirm Email");
            Assert.Contains("To: new@example.com\nSubject: BarterApp Confirmation Email", server.Mails()[0]);
            phone.Do("type \"The confirmation code goes here.\" wrong", "tap Save");
            Assert.Contains("Toast: You have not confirmed your email.", phone.Screen);
            Assert.Null(server.User("new@example.com"));

            phone.Do("type \"The confirmation code goes here.\" " + server.LastCode(), "tap Change Password",
                     "type \"Create a new 8-character minimum password here.\" short", "type \"Confirm your new password here.\" short", "tap Save");
            Assert.Contains("Toast: Your password must be at least 8 characters long.", phone.Screen);
            Assert.Null(server.User("new@example.com"));

            phone.Do("tap Reset Password", "tap Save");
            Assert.Contains("Toast: Account updated successfully.", phone.Screen);
            Assert.NotNull(server.User("new@example.com"));
            Assert.Null(server.User("first@example.com"));

            phone.Do("tap Reset Email");
            Assert.Contains("Button: Change Email\n", phone.Screen);
        }

        [Fact]
        public void AUserChangesThePasswordSignsOutAndSignsInWithIt()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            var hashcode = (string)server.User("first@example.com")["Hashcode"];
            using var phone = Phone.SignedIn(server, "first@example.com", "My Account");

            phone.Do("tap Change Password", "type \"Create a new 8-character minimum password here.\" short",
                     "type \"Confirm your new password here.\" short", "tap Save");
            Assert.Contains("Toast: Your password must be at least 8 characters long.", phone.Screen);
            phone.Do("type \"Create a new 8-character minimum password here.\" password2", "tap Save");
            Assert.Contains("Toast: Password does not match the confirm password.", phone.Screen);
            Assert.Equal(hashcode, (string)server.User("first@example.com")["Hashcode"]);

            phone.Do("tap Reset Password");
            Assert.Contains("Button: Change Password\n", phone.Screen);
            phone.Do("tap Change Password", "type \"Create a new 8-character minimum password here.\" password2",
                     "type \"Confirm your new password here.\" password2", "tap Save");
            Assert.Contains("Toast: Account updated successfully.", phone.Screen);

            phone.Do("tool Sign Out");
            Assert.Contains("Toast: See you soon!", phone.Screen);
            Assert.Contains("Tabs: [Sign in]  Sign up\n", phone.Screen);
            phone.SignIn("first@example.com", "password2");
            Assert.Contains("Toast: Hello fellow barterer!", phone.Screen);
            Assert.Contains("Button: Change Password\n", phone.Do("tab My Account"));
        }

        [Fact]
        public void TheBrowsingDistanceSizesTheBarterBox()
        {
            using var server = new Server();
            var me = server.AddUser("first@example.com", "password1");
            var neighbour = server.AddUser("near@example.com", "password1", position: "46.4000,-73.5673");
            server.AddItem(me, "Guitar", 90);
            server.AddItem(me, "Violin", 95);
            server.AddItem(neighbour, "Bike", 100);
            using var phone = Phone.SignedIn(server, "first@example.com", "My Account");

            phone.Do("tab Barter", "choose \"Select an item to barter\" Guitar");
            Assert.Contains("Label: No matching items found.\n", phone.Screen);

            phone.Do("tab My Account", "type \"50\" 120", "tap Save");
            Assert.Contains("Toast: Account updated successfully.", phone.Screen);
            Assert.Equal(120, (double)server.User("first@example.com")["Distance"]);
            phone.Do("tab Barter", "choose \"Select an item to barter\" Violin");
            Assert.Contains("Label: Bike\n", phone.Screen);
        }

        [Fact]
        public void DeletingTheAccountAsksFirstAndRemovesItsAdsAndReviews()
        {
            using var server = new Server();
            var me = server.AddUser("first@example.com", "password1");
            var other = server.AddUser("other@example.com", "password1");
            server.AddItem(me, "Guitar", 90);
            var bike = server.AddItem(other, "Bike", 100);
            server.Post("/user_like/create.php", new Dictionary<string, string> { ["user_id"] = me.ToString(), ["item_id"] = bike.ToString() });
            using var phone = Phone.SignedIn(server, "first@example.com", "My Account");

            phone.Do("tap here");
            Assert.Contains("Alert: Delete Account:", phone.Screen);
            phone.Do("answer no");
            Assert.Contains("Tabs: Barter  My Ads  [My Account]\n", phone.Screen);
            Assert.NotNull(server.User("first@example.com"));

            phone.Do("tap here", "answer yes");
            Assert.Contains("Toast: So sad to see you go...", phone.Screen);
            Assert.Contains("Tabs: [Sign in]  Sign up\n", phone.Screen);
            Assert.Null(server.User("first@example.com"));
            Assert.Empty(server.Items(me));
            Assert.Empty(server.Get($"/user_like/read.php?user_id={other}&price=100&liked_user_id={me}")["UserLikes"]);
        }

        [Fact]
        public void AFailedDeletionKeepsTheUserOnMyAccount()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            using var phone = Phone.SignedIn(server, "first@example.com", "My Account");
            server.Stop();

            phone.Do("tap here", "answer yes");
            Assert.Contains("Toast: Could not delete your account. Try again later.", phone.Screen);
            Assert.Contains("Tabs: Barter  My Ads  [My Account]\n", phone.Screen);
        }
    }
}
