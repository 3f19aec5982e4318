/*
 * The launcher activity on Android: it starts Xamarin.Forms, loads the shared App and passes back
 * the result of an image pick. Code that starts the picker with PickImageId must set
 * PickImageTaskCompletionSource first and then await its task. OnActivityResult completes that
 * task with a stream of the chosen content, or with null when the pick is cancelled.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Barter.Droid
{
    [Activity(Label = "Barter", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static readonly int PickImageId = 1000;

        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Init must run before LoadApplication, so that Forms is ready when App builds its
            // pages.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Stream stream = ContentResolver.OpenInputStream(intent.Data);
                    PickImageTaskCompletionSource.SetResult(stream);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }
    }
}
