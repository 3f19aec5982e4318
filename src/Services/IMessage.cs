/*
 * Contract for showing a text alert in long or short form.
 */
namespace Barter.Services
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
