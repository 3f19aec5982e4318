using Xamarin.Forms.Xaml;

namespace Barter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPage : Xamarin.Forms.ContentPage
    {
        public PhotoPage(System.IO.Stream photoStream, string imageTitle)
        {
            InitializeComponent();
            // The lambda returns the same stream every time, so reloading the image reads an
            // already-consumed stream; the caller must keep it open.
            this.placeholderImage.Source = Xamarin.Forms.ImageSource.FromStream(() => photoStream);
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
