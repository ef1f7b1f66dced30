/*
 * Manages the signed-in session stored in Preferences. refreshTokenResult POSTs the stored refresh
 * token, with the stored access token as Bearer, to user/refresh-access-token. On success it
 * stores the new token pair, encrypting both the values and their key names. saveKeyValues_Reset
 * removes the login status and the three encrypted entries; ApiRequest.RenewToken calls it when
 * renewal returns false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;

namespace ElnoLin.LocalStorage
{
    /// <summary>
    /// The stored session: renews the token pair, or clears it when the user is signed out.
    /// </summary>
    public class refreshToken
    {
        public void saveKeyValues_Reset()
        {
            // loginStatus is removed under its plain name and the other entries under their
            // encrypted names, so each matches the key it is read by.
            Preferences.Remove("loginStatus");
            Preferences.Remove(Cryptography.Encryption("accessToken"));
            Preferences.Remove(Cryptography.Encryption("refreshToken"));
            Preferences.Remove(Cryptography.Encryption("id"));
        }

        public bool refreshTokenResult()
        {
            try
            {
                var _client = new HttpClient();
                var uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), "")));
                Dictionary<string, string> myDict = new Dictionary<string, string>();
                myDict.Add("refreshToken", Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), "")));
                var content = new StringContent(JsonConvert.SerializeObject(myDict), System.Text.Encoding.UTF8, "application/json");
                // .Result blocks until the reply arrives, so the method returns only after the new
                // tokens are stored.
                var response = _client.PostAsync(uri, content).Result;
                var response1 = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                // Any non-success status returns false and leaves the stored tokens as they were.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(response1["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(response1["refreshToken"].ToString()));
                return true;
            }
            catch (Exception ex)
            {
                // A network error, unparseable reply or missing token field ends here and returns
                // false.
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
