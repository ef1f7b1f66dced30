// Stands in for CommunityToolkit.Maui: the Toast alert and the builder's UseMauiCommunityToolkit().
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        // The toast needs no services, so there is nothing to register.
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast
    {
        // The platform's toast surface: the phone subscribes and shows the text on its screen.
        public static event Action<string> Shown;

        public string Text { get; private set; }
        public ToastDuration Duration { get; private set; }
        public double TextSize { get; private set; }

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Shown?.Invoke(Text);
            return Task.CompletedTask;
        }
    }
}
