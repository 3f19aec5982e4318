/*
 * Enumerates the kinds of error the app tells apart, including None.
 */
namespace Barter.Models
{
    public enum ErrorType
    {
        None,
        ConfirmationCode,
        Server,

        Geolocation
    }
}
