/*
 * Runs sign-in scenarios through Phone and Server: sign-up followed by sign-in with remembered
 * credentials, refused logins, and the forgotten-password flow that emails a temporary password.
 * server.LastCode() returns the most recent code the server issued, and the tests type it back in
 * as if it had been read from the email. Persistence between app launches is tested by capturing
 * phone.Home and passing it to later Phone instances, so those instances share whatever the first
 * one saved there.
 */
using System.Linq;
using Xunit;

namespace Barter.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// The placeholder of the temporary-password entry, quoted so a "type" step can address the
        /// entry by it.
        /// </summary>
        const string TemporaryEntry = "\"Your temporary password goes here.\"";

        [Fact]
        public void AUserSignedUpThroughTheAppSignsInAndIsRemembered()
        {
            using var server = new Server();
            string home;
            using (var phone = new Phone(server))
            {
                // Read before the first phone is disposed, so that later launches reuse the same
                // saved data.
                home = phone.Home;
                phone.Do("tab Sign up", "type \"Your email goes here.\" first@example.com", "tap Confirm Email");
                // At this point LastCode is the sign-up confirmation code sent by Confirm Email.
                phone.Do("type \"The confirmation code goes here.\" " + server.LastCode(),
                         "type \"Create an 8-character minimum password here.\" password1",
                         "type \"Confirm your password here.\" password1", "tap Sign up");

                // A completed sign-up returns to the Sign in tab, so the new account can sign in
                // at once.
                phone.SignIn("first@example.com", "password1");
                Assert.Contains("Toast: Hello fellow barterer!", phone.Screen);
                Assert.Contains("Tabs: [Barter]  My Ads  My Account\n", phone.Screen);
                Assert.Contains("Picker \"Select an item to barter\"", phone.Screen);

                phone.Do("tab My Account", "tap Change Email");
                // The Change Email entry is labelled with the current address.
                Assert.Contains("Entry \"first@example.com\": ", phone.Screen);
                phone.Do("tab My Ads", "tool Add");
                Assert.Contains("Modal: New Ad\n", phone.Screen);
            }

            using (var again = new Phone(server, home: home))
            {
                // The second launch has the email filled in and the password masked with nine
                // asterisks, one for each character of "password1".
                Assert.Contains("Entry \"Email\": first@example.com\n", again.Screen);
                Assert.Contains("Entry \"Password\": *********\n", again.Screen);
                // Switching the toggle off makes the third launch start with an empty email field
                // and the switch off.
                again.Do("toggle Switch");
            }

            using (var third = new Phone(server, home: home))
            {
                Assert.Contains("Entry \"Email\": \n", third.Screen);
                Assert.Contains("Switch: off\n", third.Screen);
            }
        }

        [Theory]
        [InlineData("first@example.com", "password2")]
        [InlineData("first@example.com", "short")]
        [InlineData("first@", "password1")]
        [InlineData("other@example.com", "password1")]
        public void AWrongLoginIsRefused(string email, string password)
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            using var phone = new Phone(server);

            phone.SignIn(email, password);
            Assert.Contains("Alert: Invalid Login:", phone.Screen);
            phone.Do("answer ok");
            // Dismissing the alert returns to the sign-in tabs.
            Assert.Contains("Tabs: [Sign in]  Sign up\n", phone.Screen);
        }

        [Fact]
        public void ATemporaryPasswordSignsInToChangeThePassword()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            using var phone = new Phone(server);

            // Forgot-password mode removes the password entry and puts in the send button and a
            // link back.
            phone.Do("tap Forgot password?");
            Assert.DoesNotContain("Entry \"Password\"", phone.Screen);
            Assert.Contains("Button: Send Temporary Password\n", phone.Screen);
            Assert.Contains("Label: Back to Sign In (tap)\n", phone.Screen);

            phone.Do("type Email first@example.com", "tap Send Temporary Password");
            Assert.Contains("Toast: A temporary password has been emailed to you.", phone.Screen);
            // Single() proves that exactly one mail was sent.
            Assert.Contains("To: first@example.com\nSubject: BarterApp Temporary Password", server.Mails().Single());
            Assert.Contains("Button: Sign in\n", phone.Screen);

            // Here LastCode is the temporary password from the mail just sent.
            phone.Do($"type {TemporaryEntry} {server.LastCode()}", "tap Sign in");
            // Signing in with the temporary password lands on My Account with the reset-password
            // form.
            Assert.Contains("Alert: Reminder: You can now change your password!", phone.Screen);
            Assert.Contains("Tabs: Barter  My Ads  [My Account]\n", phone.Screen);
            Assert.Contains("Button: Reset Password\n", phone.Screen);
            Assert.Contains("Entry \"Create a new 8-character minimum password here.\"", phone.Screen);
        }

        [Fact]
        public void ATemporaryPasswordGoesOnlyToAKnownAddressAndMustMatch()
        {
            using var server = new Server();
            server.AddUser("first@example.com", "password1");
            using var phone = new Phone(server);
            phone.Do("tap Forgot password?");

            phone.Do("type Email first@", "tap Send Temporary Password");
            Assert.Contains("Toast: Invalid email. Try another one.", phone.Screen);
            phone.Do("type Email other@example.com", "tap Send Temporary Password");
            Assert.Contains("Toast: That email does not exist.", phone.Screen);
            // Neither the malformed address nor the unknown address sent a mail.
            Assert.Empty(server.Mails());

            // A temporary password that does not match the one sent is refused.
            phone.Do("type Email first@example.com", "tap Send Temporary Password", $"type {TemporaryEntry} wrong", "tap Sign in");
            Assert.Contains("Alert: Invalid Login:", phone.Screen);

            // Reset Email keeps the typed address, removes the temporary-password entry and
            // returns to the send step.
            phone.Do("answer ok", "tap Reset Email");
            Assert.Contains("Entry \"Email\": first@example.com\n", phone.Screen);
            Assert.Contains("Button: Send Temporary Password\n", phone.Screen);
            Assert.DoesNotContain(TemporaryEntry, phone.Screen);

            // "Back to Sign In" brings back the normal password field.
            phone.Do("tap Back to Sign In");
            Assert.Contains("Entry \"Password\": \n", phone.Screen);
            Assert.DoesNotContain("Send Temporary Password", phone.Screen);
        }
    }
}
