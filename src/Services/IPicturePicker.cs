/*
 * Contract for choosing a picture and getting it as a stream.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Barter.Services
{
    public interface IPicturePicker
    {
        Task<Stream> GetImageStreamAsync();
    }
}
