/*
 * Builds the MAUI app with App as its root and registers Mopups and the Community Toolkit.
 */
using CommunityToolkit.Maui;
using Mopups.Hosting;

namespace ElnoLin;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureMopups()
            .UseMauiCommunityToolkit();

        return builder.Build();
    }
}
