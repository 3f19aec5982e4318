using Xamarin.Forms.Xaml;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPage : Xamarin.Forms.ContentPage
    {
        public PhotoPage(System.IO.Stream photoStream, string imageTitle)
        {
            InitializeComponent();
            // The picture is read once; each load of the image gets a new stream over its bytes.
            var photo = new System.IO.MemoryStream();
            photoStream.CopyTo(photo);
            this.placeholderImage.Source = Xamarin.Forms.ImageSource.FromStream(() => new System.IO.MemoryStream(photo.ToArray()));
            this.Title = imageTitle;
        }

        public PhotoPage(System.Uri uri, string title)
        {
            InitializeComponent();
            // Replaces the XAML placeholder source.
            this.placeholderImage.Source = Xamarin.Forms.ImageSource.FromUri(uri);
            this.Title = title;
        }
    }
}
