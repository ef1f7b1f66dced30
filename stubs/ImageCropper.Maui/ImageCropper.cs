// Stands in for ImageCropper.Maui: asks for a photo source, gets the photo through Plugin.Media and hands its path on (the crop gesture is the device's and is left out).
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ImageCropper.Maui
{
    public class ImageCropper
    {
        public enum CropShapeType { Rectangle, Oval }

        public string PageTitle { get; set; }
        public int AspectRatioX { get; set; }
        public int AspectRatioY { get; set; }
        public CropShapeType CropShape { get; set; }
        public string SelectSourceTitle { get; set; } = "Select source";
        public string TakePhotoTitle { get; set; } = "Take Photo";
        public string PhotoLibraryTitle { get; set; } = "Choose Photo";
        public string CancelButtonTitle { get; set; } = "Cancel";
        public Action<string> Success { get; set; }

        public async void Show(Page page)
        {
            var action = await page.DisplayActionSheetAsync(SelectSourceTitle, CancelButtonTitle, null, TakePhotoTitle, PhotoLibraryTitle);
            MediaFile file = null;
            if (action == TakePhotoTitle)
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
            else if (action == PhotoLibraryTitle)
                file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
            if (file != null)
                Success?.Invoke(file.Path);
        }
    }
}
