/*
 * Loads the app's own XAML with InitializeComponent, then shows a new MainPage as the first
 * screen.
 */
using Barter.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Barter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }
    }
}
