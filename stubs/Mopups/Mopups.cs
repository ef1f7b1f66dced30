// Stands in for the Mopups package: popup pages, shown and closed through the app's modal navigation.
namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public Mopups.Animations.ScaleAnimation Animation { get; set; }
    }
}

namespace Mopups.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public class ScaleAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Mopups.Services
{
    public class MopupService
    {
        public static MopupService Instance { get; } = new MopupService();

        /// <summary>
        /// Mopups shows popups on its own layer. This stub pushes them as modal pages, and PopAsync
        /// pops whatever modal page is on top.
        /// </summary>
        public Task PushAsync(Mopups.Pages.PopupPage page, bool animate = true) =>
            Application.Current.MainPage.Navigation.PushModalAsync(page, animate);

        public Task PopAsync(bool animate = true) =>
            Application.Current.MainPage.Navigation.PopModalAsync(animate);
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        // Popups ride on modal navigation, so there is nothing to register.
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}
