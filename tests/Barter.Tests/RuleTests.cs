/*
 * Unit checks on two rules from Barter.Services: password hashing with a salt generated per
 * instance, and which address strings count as a valid email.
 */
using Barter.Services;
using Xunit;

namespace Barter.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ASaltedHashVerifiesOnlyItsOwnPassword()
        {
            var hash = new SaltedHash("password1");
            var again = new SaltedHash("password1");

            Assert.True(SaltedHash.Verify(hash.Salt, hash.Hashcode, "password1"));
            Assert.False(SaltedHash.Verify(hash.Salt, hash.Hashcode, "password2"));
            // The same password hashed twice gives different hash codes, which is why Verify must
            // be given the stored salt.
            Assert.NotEqual(hash.Hashcode, again.Hashcode);
        }

        [Theory]
        [InlineData("first@example.com", true)]
        [InlineData("first@", false)]
        [InlineData("First <first@example.com>", false)]
        public void AnAddressIsValidOnlyWhenItIsAPlainAddress(string email, bool valid)
        {
            Assert.Equal(valid, EmailClient.IsValidEmail(email));
        }
    }
}
