// Stands in for Plugin.Fingerprint: the phone's fingerprint sensor (present; a touch is accepted unless the next one is set to fail).
namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus { Succeeded, Failed }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }
}

namespace Plugin.Fingerprint
{
    using Plugin.Fingerprint.Abstractions;

    public class CrossFingerprint
    {
        public static CrossFingerprint Current { get; } = new CrossFingerprint();

        // Set by the phone stand-in or a test: the next touch on the sensor is not recognised.
        public static bool NextTouchFails { get; set; }

        public Task<bool> IsAvailableAsync() => Task.FromResult(true);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config)
        {
            var fails = NextTouchFails;
            NextTouchFails = false;
            return Task.FromResult(fails
                ? new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Failed, ErrorMessage = "Fingerprint not recognized" }
                : new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded, ErrorMessage = "" });
        }
    }
}
