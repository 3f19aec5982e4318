using Android.App;
using Android.Widget;
using Barter.Droid.Services;
using Barter.Services;

[assembly: Xamarin.Forms.Dependency(typeof(MessageAndroid))]
namespace Barter.Droid.Services
{
    /// <summary>
    /// Shows the app's short and long alerts as Android toasts.
    /// </summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
