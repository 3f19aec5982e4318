using Xunit;

namespace Barter.Tests
{
    public class AndroidHeadTests
    {
        [Fact]
        public void TheAppStartsFromMainActivityOnTheSignInTab()
        {
            using var server = new Server();
            using var phone = new Phone(server);

            Assert.Contains("Tabs: [Sign in]  Sign up\n", phone.Screen);
            Assert.Contains("Entry \"Email\": \n", phone.Screen);
            Assert.Contains("Button: Sign in\n", phone.Screen);
            Assert.Contains("Switch: on\n", phone.Screen);
        }
    }
}
