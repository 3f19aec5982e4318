using Xamarin.Forms;

namespace Barter.Views
{
    /// <summary>
    /// The ad banner; each platform draws it through its own renderer.
    /// </summary>
    public class AdControlView : View
    {
    }
}
