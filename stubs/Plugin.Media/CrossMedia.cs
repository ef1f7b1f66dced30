// Stands in for Xam.Plugin.Media: taking and picking photos, handed on to MAUI's MediaPicker.
namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Only MaxWidthHeight is read from this enum. Xam.Plugin.Media's Medium shrinks the photo to
    /// half its size, but here it leaves the photo at full size.
    /// </summary>
    public enum PhotoSize { Medium, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CustomPhotoSize { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MauiMedia();

        class MauiMedia : IMedia
        {
            public bool IsCameraAvailable => MediaPicker.Default.IsCaptureSupported;
            public bool IsTakePhotoSupported => MediaPicker.Default.IsCaptureSupported;
            public bool IsPickPhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
                ToMediaFile(await MediaPicker.Default.CapturePhotoAsync(ToPickerOptions(options)));

            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) =>
                ToMediaFile(await MediaPicker.Default.PickPhotoAsync(ToPickerOptions(options ?? new PickMediaOptions())));

            static MediaPickerOptions ToPickerOptions(PickMediaOptions options)
            {
                // DefaultCamera, SaveToAlbum, Directory and CustomPhotoSize are never read.
                // Xam.Plugin.Media acts on each of them.
                var limit = options.PhotoSize == PhotoSize.MaxWidthHeight ? options.MaxWidthHeight : null;
                return new MediaPickerOptions { CompressionQuality = options.CompressionQuality, MaximumWidth = limit, MaximumHeight = limit };
            }

            static MediaFile ToMediaFile(FileResult result) => result == null ? null : new MediaFile(result.FullPath);
        }
    }
}
