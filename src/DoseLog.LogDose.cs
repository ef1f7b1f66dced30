/*
 * Logs a dose from the dose log page. It fetches the patient's last logged dose, matches it
 * against the loaded protocol list, and then saves a new dose at the date and time chosen in the
 * calendar and time picker. The fetch sends the decrypted stored access token as a bearer header,
 * and its JSON reply fills patientProtocolLastLogged, which the later checks read. Error replies
 * and exceptions show an alert and stop. An Unauthorized reply or a missing token runs
 * refreshTokenApi and then GetLastDoseProtocol. A repeat of the same protocol dose within six
 * hours needs the user's confirmation before SetDoseAPI is awaited.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ElnoLin
{
    public partial class DoseLog : ContentPage
    {
        /// <summary>
        /// The handler returns at once. GetLastDoseProtocolAPI is async void, so its work continues
        /// after its first await and reports every outcome through its own alerts and popups.
        /// </summary>
        private void BtnStartLogdoseTimer_Clicked(object sender, EventArgs e)
        {
            GetLastDoseProtocolAPI();
        }

        private async void GetLastDoseProtocolAPI()
        {
            // Stays null when lastLoggedDose has no dosingTime. In that case the updatedAt of the
            // last logged protocol's first dosage becomes the reference time for the six-hour
            // check.
            string lastDoseDate = null;
            try
            {
                Console.WriteLine(this.patientProtocol);
                // Reset before the fetch. It keeps this empty value when protocolList is empty,
                // because it is reassigned only inside that branch.
                patientProtocolLastLogged = new PatientProtocol();
                stk_Loader.IsVisible = true;

                // The preference key is itself stored encrypted, so the plain key name is
                // encrypted before the lookup, and the stored value is decrypted afterwards.
                if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
                {
                    _client = new HttpClient();
                    // The URL is the base address, then the patient id, a slash and the protocol
                    // id. string.Format only swaps a {0} placeholder, if there is one, for an
                    // empty string.
                    var targetURI = new Uri(string.Format(GetLastDosePatientProtocolURL + patientSelected.id + "/" + patientProtocol.id, string.Empty));
                    string aToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", aToken);
                    var response = await _client.GetAsync(targetURI);
                    // The body is parsed before the status is checked, so both the success shape
                    // and the error shape are read from the same json object.
                    var res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                    Console.WriteLine(res);

                    var json = JObject.Parse(res.ToString());
                    stk_Loader.IsVisible = false;
                    if (response.IsSuccessStatusCode)
                    {
                        var lastLogged = (JObject)json["lastLoggedDose"];

                        if (lastLogged["dosingTime"] != null)
                        {
                            lastDoseDate = lastLogged["dosingTime"].ToString();
                        }
                        int currentlyLogged = 0;
                        // Defaults to lastLoggedDose itself, so protocolId and protocolDoseNumber
                        // are read from it unless a nested patientProtocol object is present.
                        var patientProtocolId_DoseNumber = (JObject)json["lastLoggedDose"];
                        if (lastLogged.ContainsKey("patientProtocol"))
                        {
                            patientProtocolId_DoseNumber = (JObject)lastLogged["patientProtocol"];

                        }
                        // currentlyLogged stays 0 when no entry matches, so the first protocol
                        // counts as last logged. When several entries match, the last one wins.
                        // For example, with [A dose 1, A dose 2, B dose 1] and a reply of A dose
                        // 2, currentlyLogged is 1.
                        if (this.protocolList.Count > 0)
                        {

                            int pos = 0;
                            foreach (PatientProtocol ds in protocolList)
                            {
                                if (ds.id == patientProtocolId_DoseNumber["protocolId"].ToString()
                                    && ds.protocolDoseNumber == patientProtocolId_DoseNumber["protocolDoseNumber"].ToString())
                                {
                                    currentlyLogged = pos;
                                }
                                pos++;
                            }
                            if (lastLogged.ContainsKey("protocolDose"))
                            {
                                // Each protocolDose entry becomes a ProtocolDosage whose iCount is
                                // its zero-based position. createdAt and updatedAt come from
                                // lastLoggedDose rather than from the item, so every entry shares
                                // them.
                                var DosageUnits = (JArray)lastLogged["protocolDose"];
                                List<ProtocolDosage> dosages = new List<ProtocolDosage>();
                                int i = 0;
                                foreach (JObject item in DosageUnits)
                                {
                                    dosages.Add(new ProtocolDosage
                                    {
                                        iCount = i.ToString(),
                                        id = item["id"].ToString(),
                                        protocolId = item["protocolId"].ToString(),
                                        doseNumber = item["doseNumber"].ToString(),
                                        doseIdentifier = item["doseIdentifier"].ToString(),
                                        doseFormulation = item["doseFormulation"].ToString(),
                                        quantity = item["quantity"].ToString(),
                                        doseUnit = item["doseUnit"].ToString(),
                                        isActive = item["isActive"].ToString(),
                                        createdBy = item["createdBy"].ToString(),
                                        createdAt = lastLogged["createdAt"].ToString(),
                                        updatedAt = lastLogged["updatedAt"].ToString(),

                                    });
                                    i++;
                                }
                                // The matched list entry gets these dosages, and the next line
                                // makes it the last logged protocol whose
                                // selectedDosage[0].updatedAt the fallback time reads.
                                protocolList[currentlyLogged].selectedDosage = dosages;
                            }

                            patientProtocolLastLogged = protocolList[currentlyLogged];
                            if (lastLogged.ContainsKey("lastLoggedNonManualDose"))
                            {
                                // Only the key's presence is checked, not its value. The 'n'
                                // marker turns off the six-hour confirmation below.
                                patientProtocolLastLogged.lastLoggedNonManualDose = 'n';
                            }
                        }

                    }
                    else
                    {

                        stk_Loader.IsVisible = false;
                        // Only the first error decides the alert, because both branches return
                        // inside the loop.
                        var errorMsg = (JArray)json["errors"];
                        if (errorMsg != null)
                        {
                            foreach (JObject s in errorMsg)
                            {
                                if (s["message"].ToString().Contains("Undefined column(s): [protocolId] query"))
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorVerifiedPatient, "OK");
                                    return;
                                }
                                else
                                {
                                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            var errorText = json["message"].ToString();
                            // On an Unauthorized response the token is refreshed and
                            // GetLastDoseProtocol is called. The dose is not saved; the user logs
                            // it again with the renewed token.
                            if (errorText.Contains("Unauthorized"))
                            {
                                stk_Loader.IsVisible = true;
                                await refreshTokenApi();
                                stk_Loader.IsVisible = false;
                                GetLastDoseProtocol();
                                return;
                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, errorText, "OK");
                                return;
                            }
                        }

                    }
                }
                else
                {
                    // With no stored access token, a refresh is attempted and the fetch is started
                    // again, and the dose is likewise not saved.
                    stk_Loader.IsVisible = true;
                    await refreshTokenApi();
                    stk_Loader.IsVisible = false;
                    GetLastDoseProtocol();
                    return;
                }
            }
            catch (Exception ex)
            {
                // The failure is classified by substrings of the exception message: endpoint or
                // timeout errors, host-resolution errors, or any other text shown as it is.
                var exceptionMessage = ex.Message;


                stk_Loader.IsVisible = false;
                if (exceptionMessage.Contains("Endpoint") || exceptionMessage.Contains("timed out"))
                {

                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");

                }
                else
                {
                    if (exceptionMessage.Contains("resolve host"))
                    {
                        await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");

                    }
                    else
                        await DisplayAlert(GlobalVariables.ElnoLin, exceptionMessage, "OK");


                }
                // Returning here means no dose is saved after a failed fetch.
                return;
            }

            Console.WriteLine(patientProtocolLastLogged);
            DateTime fDate = DateTime.Now;
            DateTime sDate = DateTime.Now;
            if (lastDoseDate == null)
            {
                // Server times are Unix epoch milliseconds held as strings, so they are added to
                // the UTC epoch and converted to local time.
                DateTime temp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(patientProtocolLastLogged.selectedDosage[0].updatedAt));
                sDate = temp.ToLocalTime();

            }
            else
            {
                DateTime temp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(lastDoseDate));
                sDate = temp.ToLocalTime();
            }
            // A dose logged two hours ago gives newDate four hours from now, so fDate < newDate
            // holds and the prompt may show. A dose logged seven hours ago gives newDate one hour
            // in the past, so there is no prompt.
            DateTime newDate = sDate.AddHours(6);
            // The prompt needs the same protocol id and dose number, no 'n' marker, and less than
            // six hours elapsed. Cancel ends without saving, and Yes continues.
            if ((patientProtocolLastLogged.id == patientProtocol.id)
                && (patientProtocolLastLogged.protocolDoseNumber == patientProtocol.protocolDoseNumber)
                && patientProtocolLastLogged.lastLoggedNonManualDose != 'n'
                && fDate < newDate)
            {
                if (!await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.sameDoseWithInSixHours, "Yes", "Cancel"))
                {
                    return;
                }
            }
            // While the picker still holds dosetimespan, the time becomes the current time of day
            // and the future check is skipped. Otherwise the chosen date and time must be earlier
            // than now.
            if (dosetimespan == dtPicker.Time)
            {
                dtPicker.Time = DateTime.Now.TimeOfDay;
            }
            else
            {
                // For example, today's date with a time one hour ahead is not earlier than now, so
                // the alert shows and nothing is saved.
                if (!(DateTime.Now > (calender.SelectedDate.Value.Date + dtPicker.Time)))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "DateTime cannot be more than current DateTime.", "OK");
                    return;
                }
            }
            DateTime selectedDate = (DateTime)calender.SelectedDate;
            // Converting to DateTimeOffset gives a local or unspecified DateTime the device's
            // local offset. The result is in Unix milliseconds, the same unit the server times are
            // read in.
            long dosingTime = ((DateTimeOffset)(selectedDate.Date + dtPicker.Time)).ToUnixTimeMilliseconds();
            // An observation time must already be set, otherwise the alert below asks for one and
            // nothing is saved.
            if (!string.IsNullOrEmpty(ObservTime))
            {
                bool saved;
                // When changedDoseNo is 0, RecentDoseNo is sent as the dose number instead.
                if (changedDoseNo == 0)
                {
                    // The save is awaited, so the thank-you popup appears only once the server
                    // has saved the dose.
                    saved = await SetDoseAPI(RecentDoseNo.ToString(), dosingTime);
                }
                else
                {
                    saved = await SetDoseAPI(changedDoseNo.ToString(), dosingTime);
                }
                // When SetDoseAPI returns false, this method shows nothing further.
                if (saved)
                    await Mopups.Services.MopupService.Instance.PushAsync(new CustomeAlertBox("Thanks for logging your dose.", "Don't forget to check-in when your timer goes off!", "OK", "Log another dose", patientSelected));

            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, "Please select an Observation Time in Patient Protocol .", "OK");
            }
        }
    }
}
