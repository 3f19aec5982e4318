/*
 * Tests the sign-up flow: ask for a code by email, type the code and the password twice, then
 * create the account. The constants hold the quoted placeholder texts that "type" steps use to
 * address the four sign-up entries. Each test checks what the server stored, or that server.User
 * returns null for no user, as well as the screen.
 */
using System.Linq;
using Xunit;

namespace Barter.Tests
{
    public class SignUpTests
    {
        const string EmailEntry = "\"Your email goes here.\"";
        const string CodeEntry = "\"The confirmation code goes here.\"";
        const string PasswordEntry = "\"Create an 8-character minimum password here.\"";
        const string ConfirmEntry = "\"Confirm your password here.\"";

        [Fact]
        public void AUserSignsUpWithTheEmailedCodeAndThenSignsIn()
        {
            using var server = new Server();
            using var phone = new Phone(server);

            // After Confirm Email the button is hidden and Sign up stays disabled until the code
            // and both passwords are filled in.
            phone.Do("tab Sign up", $"type {EmailEntry} first@example.com", "tap Confirm Email");
            Assert.Contains("Toast: A confirmation code has been emailed to you.", phone.Screen);
            Assert.Contains("To: first@example.com\nSubject: BarterApp Confirmation Email", server.Mails().Single());
            Assert.DoesNotContain("Button: Confirm Email", phone.Screen);
            Assert.Contains("Button: Sign up (disabled)", phone.Screen);

            // LastCode is the code from the mail just sent.
            phone.Do($"type {CodeEntry} {server.LastCode()}", $"type {PasswordEntry} password1", $"type {ConfirmEntry} password1");
            Assert.Contains("Button: Sign up\n", phone.Screen);

            phone.Do("tap Sign up");
            Assert.Contains("Toast: Welcome aboard fellow barterer!", phone.Screen);
            Assert.Contains("Tabs: [Sign in]  Sign up", phone.Screen);
            var user = server.User("first@example.com");
            // Without a position argument, the stored user gets these coordinates.
            Assert.Equal(45.5017, (double)user["Latitude"]);
            Assert.Equal(-73.5673, (double)user["Longitude"]);
            // The user record must not contain the plain password.
            Assert.DoesNotContain("password1", user.ToString());

            // Returning to the tab after a successful sign-up shows an empty form at the first
            // step again.
            phone.Do("tab Sign up");
            Assert.Contains("Entry \"Your email goes here.\": \n", phone.Screen);
            Assert.Contains("Button: Confirm Email\n", phone.Screen);

            phone.SignIn("first@example.com", "password1");
            Assert.Contains("Toast: Hello fellow barterer!", phone.Screen);
        }

        [Fact]
        public void AnInvalidOrTakenAddressGetsNoCode()
        {
            using var server = new Server();
            server.AddUser("taken@example.com", "password1");
            using var phone = new Phone(server);

            // An empty address is refused the same way as a malformed one.
            phone.Do("tab Sign up", "tap Confirm Email");
            Assert.Contains("Toast: Invalid email. Try another one.", phone.Screen);
            phone.Do($"type {EmailEntry} first@", "tap Confirm Email");
            Assert.Contains("Toast: Invalid email. Try another one.", phone.Screen);
            // A refused address stays in the entry and the Confirm Email button stays available.
            Assert.Contains("Entry \"Your email goes here.\": first@\n", phone.Screen);
            Assert.Contains("Button: Confirm Email\n", phone.Screen);

            phone.Do($"type {EmailEntry} taken@example.com", "tap Confirm Email");
            Assert.Contains("Toast: That email is taken. Try another one.", phone.Screen);
            // No mail went out for any of the three refused addresses.
            Assert.Empty(server.Mails());
        }

        [Fact]
        public void AWrongCodeOrPasswordStoresNoUserAndResetEmailStartsOver()
        {
            using var server = new Server();
            using var phone = new Phone(server);
            phone.Do("tab Sign up", $"type {EmailEntry} first@example.com", "tap Confirm Email");

            // Passwords that do not match keep Sign up disabled.
            phone.Do($"type {CodeEntry} {server.LastCode()}", $"type {PasswordEntry} password1", $"type {ConfirmEntry} password2");
            Assert.Contains("Button: Sign up (disabled)", phone.Screen);
            // Passwords that match but are five characters long, below the eight-character
            // minimum, also keep it disabled.
            phone.Do($"type {PasswordEntry} short", $"type {ConfirmEntry} short");
            Assert.Contains("Button: Sign up (disabled)", phone.Screen);

            // A wrong code is caught only when Sign up is tapped, and no user is stored.
            phone.Do($"type {CodeEntry} not-the-code", $"type {PasswordEntry} password1", $"type {ConfirmEntry} password1", "tap Sign up");
            Assert.Contains("Toast: Incorrect confirmation code.", phone.Screen);
            Assert.Null(server.User("first@example.com"));

            // Reset Email goes back to the address step and hides the Sign up button.
            phone.Do("tap Reset Email");
            Assert.Contains("Button: Confirm Email\n", phone.Screen);
            Assert.DoesNotContain("Button: Sign up", phone.Screen);
        }

        [Fact]
        public void WithoutAPositionTheUserIsNotStored()
        {
            using var server = new Server();
            // With no position, tapping Sign up raises the location alert and no user is stored.
            using var phone = new Phone(server, position: null);
            phone.Do("tab Sign up", $"type {EmailEntry} first@example.com", "tap Confirm Email");

            phone.Do($"type {CodeEntry} {server.LastCode()}", $"type {PasswordEntry} password1", $"type {ConfirmEntry} password1", "tap Sign up");
            Assert.Contains("Alert: Location Services:", phone.Screen);
            Assert.Null(server.User("first@example.com"));
        }
    }
}
