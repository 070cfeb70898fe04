/*
 * Contract for getting a picked image asynchronously as a Stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace QuataTix.Services
{
    public interface IPhotoPickerService
    {
        Task<Stream> GetImageStreamAsync();
    }
}
