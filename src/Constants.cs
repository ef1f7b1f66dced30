/*
 * Holds fixed settings: the Cognito identity pool and region, the SNS region, and platform
 * application ARNs for push notifications; Android intent action and permission names for GCM; and
 * the app's package and project names.
 */
using Amazon;

namespace ElnoLin
{
    public class Constants
    {
        //internal  service
        public const string IdentityPoolId = "YOUR_COGNITO_IDENTITY_POOL_ID";

        /// <summary>
        /// Cognito and SNS both use the US East 1 region.
        /// </summary>
        public static RegionEndpoint CognitoRegion = RegionEndpoint.USEast1;

        public static RegionEndpoint SnsRegion = RegionEndpoint.USEast1;

        /// <summary>
        /// The SNS platform application ARN is kept separately for Android and for iOS.
        /// </summary>
        public const string AndroidPlatformApplicationArn = "YOUR_ANDROID_PLATFORM_APPLICATION_ARN";
        public const string iOSPlatformApplicationArn = "YOUR_IOS_PLATFORM_APPLICATION_ARN";

        public const string GoogleConsoleProjectId = "YOUR_GOOGLE_CONSOLE_PROJECT_ID";

        // Google GCM Service
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        /// <summary>
        /// These are the intent actions for the GCM registration callback and retry, and the
        /// permission name a sender must hold.
        /// </summary>
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";

        //project details
        public const string Package_name = "com.elnolin.elnolin";
        /// <summary>
        /// Must match the app's package identifier used for intent filtering.
        /// </summary>
        public const string Project_name = "ElnoLin";
    }
}
