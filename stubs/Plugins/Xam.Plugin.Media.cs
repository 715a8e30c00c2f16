// Stand-in for Xam.Plugin.Media (not served): there is no camera or gallery here, so picking or taking a
// photo asks the person, on the top page, for the path of an image file; cancelling gives no file.
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Stubs;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PathMedia();
    }

    sealed class PathMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsPickPhotoSupported => true;
        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Ask("Gallery", "Path of the photo to pick");
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Ask("Camera", "Path of the photo taken");

        static async Task<MediaFile> Ask(string title, string message) =>
            await Screen.Ask(title, message) is string path ? new MediaFile(path) : null;
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsPickPhotoSupported { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
    }

    public enum CameraDevice { Rear }

    /// <summary>The photo is handed on as it is: no compression happens here.</summary>
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
    }

    /// <summary>The photo is handed on as it is: no compression and no album here.</summary>
    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }
}
