using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Dallanex
{
    /// <summary>
    /// All values are kept as strings, so callers parse dates and flags themselves; an unset key
    /// reads back as an empty string.
    /// </summary>
    public static class Setting
    {
        /// <summary>  
        /// The last used email settings key  
        /// </summary>  
        private const string LastEmailSettingsKey = "last_email_key";

        /// <summary>  
        /// The sub Expiration Date key  
        /// </summary>  
        private const string SubExpirationDateKey = "sub_expiration";

        /// <summary>  
        /// The isValidPurchase key  
        /// </summary>  
        private const string IsValidPurchaseKey = "valid_purchase";                          

        /// <summary>  
        /// Gets the app settings.  
        /// </summary>  
        /// <value>The app settings.</value>  
        private static ISettings AppSettings
        {
            get
            {
                // Read on every access rather than cached, so each get or set goes through the
                // current plugin instance.
                return CrossSettings.Current;
            }
        }

        /// <summary>  
        /// the default email settings value  
        /// </summary>  
        private static readonly string EmailSettingsDefault = string.Empty;

        /// <summary>  
        /// the default sub expiration date settings value  
        /// </summary>  
        private static readonly string SubExpirationDateDefault = string.Empty;

        /// <summary>  
        /// the default valid purchase settings value  
        /// </summary>  
        private static readonly string IsValidPurchaseDefault = string.Empty;

        /// <summary>  
        /// Gets or sets the last used email.  
        /// </summary>  
        /// <value>The last used email.</value>  
        public static string LastUsedEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault(LastEmailSettingsKey, EmailSettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastEmailSettingsKey, value);
            }
        }


        /// <summary>  
        /// Gets or sets the sub Expiration Date.  
        /// </summary>  
        /// <value>The sub Expiration Date.</value>  
        public static string SubExpirationDate
        {
            get
            {
                // Callers treat an empty result as having no expiry stored, and App then sends a
                // logged-in user to the welcome page.
                return AppSettings.GetValueOrDefault(SubExpirationDateKey, SubExpirationDateDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SubExpirationDateKey, value);
            }
        }

        /// <summary>  
        /// Gets or sets the IsValidPurchase.  
        /// </summary>  
        /// <value>The IsValidPurchase.</value>  
        public static string IsValidPurchase
        {
            get
            {
                // Holds text such as "false" rather than a bool; unset reads as empty, which is
                // neither "true" nor "false".
                return AppSettings.GetValueOrDefault(IsValidPurchaseKey, IsValidPurchaseDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(IsValidPurchaseKey, value);
            }
        }

     
    }
}
