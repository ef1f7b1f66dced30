// Stands in for Xam.Plugins.Settings: string settings kept in MAUI Preferences under the same keys.
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Offers only string get and set, without Xam.Plugins.Settings' Remove, Clear or fileName
    /// argument.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new PreferencesSettings();

        class PreferencesSettings : ISettings
        {
            public string GetValueOrDefault(string key, string defaultValue) => Preferences.Default.Get(key, defaultValue);

            public bool AddOrUpdateValue(string key, string value)
            {
                Preferences.Default.Set(key, value);
                return true;
            }
        }
    }
}
