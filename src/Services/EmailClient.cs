/*
 * Validates an email string: MailAddress must parse it, and the parsed address must equal the
 * whole input.
 */
using System.Net.Mail;

namespace Barter.Services
{
	public static class EmailClient
	{
        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
