// Stand-in for Plugin.Media: picking or taking a photo gives the file the host chose with `photo FILE`
// (none chosen: the user cancelled, null).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }
    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public sealed class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        sealed class Device : IMedia
        {
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next());
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next());
        }

        // The photo the next pick or shot gives; the host sets it.
        public static string NextPhoto { get; set; }

        public static IMedia Current { get; } = new Device();

        static MediaFile Next()
        {
            var path = NextPhoto;
            NextPhoto = null;
            return path == null ? null : new MediaFile(path);
        }
    }
}
