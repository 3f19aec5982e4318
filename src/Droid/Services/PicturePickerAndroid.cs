/*
 * Registers the Android picture picker with the Xamarin.Forms dependency service. It opens a
 * system chooser for any image type and returns the task of a completion source kept on the main
 * activity, under request code MainActivity.PickImageId.
 */
using Android.Content;
using Barter.Droid.Services;
using Barter.Services;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(PicturePickerAndroid))]
namespace Barter.Droid.Services
{
    public class PicturePickerAndroid : IPicturePicker
    {
        public Task<Stream> GetImageStreamAsync()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            var mainActivity = Forms.Context as MainActivity;
            mainActivity.StartActivityForResult(
                Intent.CreateChooser(imageIntent, "Select Picture"), MainActivity.PickImageId);

            // Each call replaces any earlier source, so only the newest request's task can be
            // completed.
            mainActivity.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return mainActivity.PickImageTaskCompletionSource.Task;
        }
    }
}
