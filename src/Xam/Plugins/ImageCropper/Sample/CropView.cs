/*
 * A full-screen black page with no navigation bar that holds image bytes and a refresh callback.
 * The callback runs only when the page disappears with DidCrop set.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Xam.Plugins.ImageCropper.Sample
{
    public class CropView : ContentPage
    {
        public byte[] Image;
        public Action RefreshAction;
        public bool DidCrop;

        public CropView(byte[] imageAsByte, Action refreshAction)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = Colors.Black;
            Image = imageAsByte;
            RefreshAction = refreshAction;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Nothing in this class sets DidCrop.
            if (DidCrop)
            {
                RefreshAction.Invoke();
            }
        }
    }
}
