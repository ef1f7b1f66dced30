using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin
{
    /// <summary>
    /// The pages' request with the stored token, its alerts and the token renewal.
    /// </summary>
    public static class ApiRequest
    {
        /// <summary>
        /// Sends one request with the stored token and hides loader (if given) on the reply. Returns the body on success;
        /// otherwise alerts errors[].message or message (on "Unauthorized" renews the token and runs retry, if given)
        /// and returns null.
        /// </summary>
        public static async Task<JObject> Send(Page page, VisualElement loader, HttpMethod method, string url, object body, Action retry)
        {
            HttpClient client = new HttpClient();
            Uri uri = new Uri(string.Format(url, string.Empty));
            string accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.SendAsync(request);
            var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(result);
            JObject joResponse = JObject.Parse(result.ToString());
            if (loader != null)
                loader.IsVisible = false;
            if (response.IsSuccessStatusCode)
                return joResponse;
            JArray errors = (JArray)joResponse["errors"];
            if (errors != null)
            {
                foreach (JObject root in errors)
                {
                    await page.DisplayAlert(GlobalVariables.ElnoLin, root["message"].ToString(), "OK");
                }
            }
            else if (joResponse["message"].ToString().Contains("Unauthorized"))
            {
                if (retry != null)
                    RenewToken(retry);
            }
            else
            {
                await page.DisplayAlert(GlobalVariables.ElnoLin, joResponse["message"].ToString(), "OK");
            }
            return null;
        }
        public static async Task ShowException(Page page, VisualElement loader, Exception ex)
        {
            string msg = ex.Message;
            if (loader != null)
                loader.IsVisible = false;
            if (msg.Contains("Endpoint"))
                await page.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            else if (msg.Contains("resolve host"))
                await page.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            else
                await page.DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
        }
        /// <summary>
        /// Renews the token pair and runs retry (before returning); if that fails the session is cleared and SignIn shown.
        /// </summary>
        public static async void RenewToken(Action retry)
        {
            if (new refreshToken().refreshTokenResult())
            {
                retry();
                return;
            }
            new refreshToken().saveKeyValues_Reset();
            if (DeviceInfo.Platform == DevicePlatform.Android)
                Application.Current.MainPage = new SignIn();
            else
                await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
        }
    }
}
