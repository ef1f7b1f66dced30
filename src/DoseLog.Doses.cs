using CalendarView.MAUI;
using ElnoLin.LocalStorage;
using ElnoLin.StateManagement;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text;

namespace ElnoLin;

public partial class DoseLog : ContentPage
{
    #region API and normal Methods
    //Check For If Token expire
    private async Task refreshTokenApi()
    {
        try
        {
            _client = new HttpClient();
            var url = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
            // Both the preference key and its value go through Cryptography, so reads must encrypt
            // the key name and decrypt the value, matching how they are written below.
            var accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var Dict = new Dictionary<string, string>()
            {
                { "refreshToken",Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"),null).ToString()) }
            };
            var jsonString = JsonConvert.SerializeObject(Dict);
            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            var response2 = await _client.PostAsync(url, content);
            // The body is read, deserialized and then parsed again as an object; a body that is
            // not a JSON object throws here and so ends in sign-out.
            var resultAssessment = JsonConvert.DeserializeObject(response2.Content.ReadAsStringAsync().Result);
            JObject joResponse2 = JObject.Parse(resultAssessment.ToString());
            if (response2.IsSuccessStatusCode)
            {
                // Both tokens are written back with encrypted key and encrypted value, the same
                // form the requests read them in.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(joResponse2["accessToken"].ToString())); //save token to reuse
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(joResponse2["refreshToken"].ToString())); //save refreshToken to reuse

                // The protocol list is rebound only after the new tokens are stored, so those
                // calls use the renewed token.
                BindProtocolList();
            }
            else
            {
                //Delete Data On Log Out
                var refreshToken_ = new LocalStorage.refreshToken();
                refreshToken_.saveKeyValues_Reset();
                // On Android the whole page stack is replaced by sign-in. Elsewhere sign-in is
                // pushed modally over the current page.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Application.Current.MainPage = new SignIn();
                    stk_Loader.IsVisible = false;
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                    stk_Loader.IsVisible = false;
                }
            }

        }
        catch (Exception ex)
        {
            // Any failure, including a missing stored token, is handled like a rejected refresh
            // and signs the user out.
            Console.WriteLine(ex.Message);
            //Delete Data On Log Out
            var refreshToken_ = new LocalStorage.refreshToken();
            refreshToken_.saveKeyValues_Reset();
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Application.Current.MainPage = new SignIn();
                stk_Loader.IsVisible = false;
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                stk_Loader.IsVisible = false;
            }

        }
    }

    //Back button
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }

    #endregion

    #region Date time pickers and events
    public void CurrentDate(object sender, EventArgs args)
    {
        var _dateSelected = calender.SelectedDate;
        Console.WriteLine("dateSelect" + _dateSelected);
    }
    /// <summary>
    /// Runs on every picker property change, not only Time. It joins the calendar day with the
    /// picked time and rejects any moment that is not strictly before now.
    /// </summary>
    private void OnTimePickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        //disabled future hours
        DateTime now = DateTime.Now; //this is a localTime
        var changedDateTime = calender.SelectedDate;

        if (changedDateTime != null)
        {
            // Example: calendar today, picker 11:00 and now 10:15 gives 11:00 today, which is not
            // in the past, so the picker is reset to 10:15. A past calendar day accepts any time.
            DateTime selectedDateTime = new DateTime(changedDateTime.Value.Year, changedDateTime.Value.Month, changedDateTime.Value.Day).Add(dtPicker.Time.Value);
            if (now > selectedDateTime)
            {
                // The format is 12-hour with AM/PM and carries a leading space from the format
                // string.
                ObservationTime.Text = String.Format("{0: hh:mm tt}", selectedDateTime) + " ";
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, "DateTime cannot be more than current DateTime.", "OK");
                // Setting Time raises this handler again, this time with the current time of day.
                dtPicker.Time = now.TimeOfDay;
                ObservationTime.Text = String.Format("{0: hh:mm tt}", now) + " ";
            }
        }
    }
    private void TimePicker_Clicked(object sender, EventArgs e)
    {
        // Opens the native picker directly through the platform view. This assumes the handler is
        // already attached, so the page must be loaded first.
#if ANDROID
        var timePickerHandler = dtPicker.Handler as ITimePickerHandler;
        timePickerHandler.PlatformView.PerformClick();
#endif
    }
    #endregion

    #region Api and data methods
    /// <summary>
    /// Sends one dose log for the selected patient and protocol. A dose number is always required,
    /// even when a manual entry is typed. Returns whether the server saved it.
    /// </summary>
    private async Task<bool> SetDoseAPI(string protocolDoseNumber, long dosingTime)
    {
        if (string.IsNullOrEmpty(protocolDoseNumber))
        {
            await this.DisplayAlert(GlobalVariables.ElnoLin, "Please select a dose .", "OK");
            return false;
        }
        string Messager = "";
        try
        {
            //Loader
            stk_Loader.IsVisible = true;

            _client = new HttpClient();
            var url = new Uri(string.Format(SetDoseURL, string.Empty));
            var accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var txtManualEntryText = txtManualEntry.Text;
            // Manual text takes priority: when present, the dose number is sent as null, and an
            // empty box is sent as null instead of "".
            if (string.IsNullOrEmpty(txtManualEntryText)) { txtManualEntryText = null; }
            else
            {
                protocolDoseNumber = null;
            }
            var Dict = new Dictionary<string, object>()
                {
                    { "patientId", patientSelected.id },
                    { "protocolId", protocolList[selectedProtocolButton].id },
                    { "protocolDoseNumber", protocolDoseNumber },
                    { "dosingTime",dosingTime},
                    { "manualDoseEntry", txtManualEntryText},
                    
                };
            // The pre-dose answers are included only when there are any; otherwise the key is left
            // out.
            if (preDoseQuestions.Count > 0)
            {
                Dict.Add("ptPreDoseQuestions", preDoseQuestions);
            }
            var jsonString = JsonConvert.SerializeObject(Dict);
            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

            var response2 = await _client.PutAsync(url, content);
            var resultAssessment = JsonConvert.DeserializeObject(response2.Content.ReadAsStringAsync().Result);
            Console.WriteLine(resultAssessment);
            JObject joResponse2 = JObject.Parse(resultAssessment.ToString());
            if (response2.IsSuccessStatusCode)
            {
                var _message = joResponse2["message"].ToString();
                txtManualEntry.Text = "";

                stk_Loader.IsVisible = false;

                // Retain LOGGEDDOSE
                var _LoggedDose = joResponse2["loggedDose"];
                // The logged dose is kept in shared state so other pages can read its time. The
                // server reply must contain id, patientId and dosingTime.
                DoseLogTimeModel DoseTimeObj = new DoseLogTimeModel
                {
                    id = (int)_LoggedDose["id"],
                    patientId = (int)_LoggedDose["patientId"],
                    dosingTime = (long)_LoggedDose["dosingTime"]
                };
                DoseLogTimeState.Instance.SetDoseTimeObj(DoseTimeObj);
                // Answers are cleared both locally and in shared state only after a successful
                // save, so a failed send keeps them for another try.
                preDoseQuestions.Clear();
                PreDoseQuestionsState.Instance.ClearPreDoseQuestions();
                return true;
            }
            else
            {
                stk_Loader.IsVisible = false;
                Messager = "Error";
                // When the reply carries an errors array, every message is shown in turn and the
                // method stops. Timeout and endpoint texts are replaced by the general error
                // message.
                var Errors = (JArray)joResponse2["errors"];//getData
                if (Errors != null)
                {
                    foreach (var Error in Errors)
                    {
                        //Foreach messageData in Errors
                        Messager = ((JObject)Error)["message"].ToString();
                        if (Messager.Contains("Endpoint") || Messager.Contains("timed out"))
                        {
                            Messager = "Endpoint";
                            await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                        }
                        else
                            await this.DisplayAlert(GlobalVariables.ElnoLin, Messager, "OK");
                    }
                    return false;
                }
                Messager = joResponse2["message"].ToString();
                // On Unauthorized the token is renewed, but this dose is not sent again; the user
                // has to submit it once more.
                if (Messager.Contains("Unauthorized"))
                {
                    Messager = "Unauthorized";
                    stk_Loader.IsVisible = true;
                    refreshTokenApi();
                    stk_Loader.IsVisible = false;
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    await this.DisplayAlert(GlobalVariables.ElnoLin, Messager, "OK");
                }
            }
        }
        catch (Exception ex)
        {
            Messager = ex.Message;
            stk_Loader.IsVisible = false;
            // Exceptions are sorted by matching text in their messages: timeouts map to the
            // general error, host-lookup failures map to the no-internet message, and any other
            // text is shown as it is.
            if (Messager.Contains("Endpoint") || Messager.Contains("timed out"))
            {
                Messager = "Endpoint";
                await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (Messager.Contains("resolve host"))
            {
                Messager = "resolve host";
                await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
                await this.DisplayAlert(GlobalVariables.ElnoLin, Messager, "OK");
        }
        return false;
    }


    //DoseLog RecentDose
    //Notes:
    //The Query[GetLastDosePatientProtocol] Makes sure the Dose selected is from an active Protocol
    //Display Last Logged Dose if the selected Protocol is not changed
    //Display Protocol Dose if the selected Protocol is changed
    private async void ProtocolRecentDose()
    {
#region 
        // Fills the recent-dose panel. It picks the protocol's own dosage or the last logged
        // dose's dosage by comparing their updatedAt values.
        stkRecentDose.Children.Clear();
        RecentDoseNo = 0;
        patientProtocolLastLogged = new PatientProtocol();
        try
        {
            // With no stored token, it skips the request and goes straight to a renewal.
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                var url = new Uri(string.Format(GetLastDosePatientProtocolURL + patientSelected.id + "/" + patientProtocol.id, string.Empty));
                var accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var response2 = await _client.GetAsync(url);
                var resultAssessment = JsonConvert.DeserializeObject(response2.Content.ReadAsStringAsync().Result);
                Console.WriteLine(resultAssessment);
                JObject joResponse2 = JObject.Parse(resultAssessment.ToString());
                if (response2.IsSuccessStatusCode)
                {
                    JObject joResponseLastLoggedDose = (JObject)joResponse2["lastLoggedDose"];
                    PatientProtocol patientProtocolLastLoggedTemp = new PatientProtocol();

                    // Both updatedAt values must parse as long, or this throws into the catch.
                    // Example: protocol 1700 and logged dose 1600 means the protocol changed, so
                    // its current dosage is shown. With equal values, the logged dose is shown.
                    if (long.Parse(patientProtocol.updatedAt) > long.Parse(joResponseLastLoggedDose["updatedAt"].ToString()))
                    {
                        patientProtocolLastLoggedTemp.selectedDosage = patientProtocol.selectedDosage;
                    }
                    else
                    {
                        JArray protocolDose = (JArray)joResponseLastLoggedDose["protocolDose"];
                        List<ProtocolDosage> lastLoggedDosages = new List<ProtocolDosage>();
                        int count = 0;
                        foreach (var dosageObj in protocolDose) //patientDosageList RefereshedData
                        {
                            // Every field is read with ToString, so a missing field throws and the
                            // error text is shown. iCount records the position within this list.
                            lastLoggedDosages.Add(new ProtocolDosage { iCount = count.ToString(), id = dosageObj["id"].ToString(), protocolId = dosageObj["protocolId"].ToString(), doseNumber = dosageObj["doseNumber"].ToString(), doseIdentifier = dosageObj["doseIdentifier"].ToString(), doseFormulation = dosageObj["doseFormulation"].ToString(), quantity = dosageObj["quantity"].ToString(), doseUnit = dosageObj["doseUnit"].ToString(), isActive = dosageObj["isActive"].ToString(), createdBy = dosageObj["createdBy"].ToString(), createdAt = dosageObj["createdAt"].ToString(), updatedAt = dosageObj["updatedAt"].ToString() });
                            count++;
                        }
                        patientProtocolLastLoggedTemp.selectedDosage = lastLoggedDosages;
                    }
                    if (patientProtocolLastLoggedTemp.selectedDosage.Count > 0)
                    {
                        foreach (ProtocolDosage dos in patientProtocolLastLoggedTemp.selectedDosage)
                        {
                            // RecentDoseNo ends up as the dose number of the last entry listed.
                            RecentDoseNo = Convert.ToInt32(dos.doseNumber);
                            var dosageTxt = new Label();
                            var textToDis = "•  " + dos.doseFormulation + " - " + dos.quantity + " " + dos.doseUnit;
                            dosageTxt.Text = textToDis;
                            dosageTxt.Padding = new Thickness(10, 5, 0, 5);
                            dosageTxt.FontSize = 15;
                            dosageTxt.LineBreakMode = LineBreakMode.CharacterWrap;
                            stkRecentDose.Children.Add(dosageTxt);
                        }
                    }
                    else
                    {
                        var dosageTxt = new Label();
                        dosageTxt.Text = "No dose selected";
                        dosageTxt.Padding = new Thickness(0, 5, 0, 5);
                        dosageTxt.FontSize = 15;
                        dosageTxt.HorizontalTextAlignment = TextAlignment.Center;
                        dosageTxt.HorizontalOptions = LayoutOptions.FillAndExpand;
                        dosageTxt.VerticalOptions = LayoutOptions.CenterAndExpand;
                        var horStack = new StackLayout();
                        horStack.Orientation = StackOrientation.Horizontal;
                        horStack.HorizontalOptions = LayoutOptions.FillAndExpand;
                        horStack.VerticalOptions = LayoutOptions.StartAndExpand;
                        horStack.Children.Add(dosageTxt);
                        stkRecentDose.Children.Add(horStack);
                    }
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    var Errors = (JArray)joResponse2["errors"];//getData
                    if (Errors != null)
                    {
                        // Only the first error is shown, since both branches return inside the
                        // loop.
                        foreach (var Error in Errors) //Foreach messageData in Errors
                        {
                            // This server message is mapped to the unverified-patient text instead
                            // of the general error.
                            if (((JObject)Error)["message"].ToString().Contains("Undefined column(s): [protocolId] query"))
                            {
                                await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorVerifiedPatient, "OK");
                                return;
                            }
                            await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                            return;
                        }
                    }
                    else
                    {
                        var Messager = joResponse2["message"].ToString();
                        if (Messager.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            await refreshTokenApi();
                            stk_Loader.IsVisible = false;
                            GetLastDoseProtocol();
                        }
                        else
                        {
                            await this.DisplayAlert(GlobalVariables.ElnoLin, Messager, "OK");
                            return;
                        }
                    }
                }
            }
            else
            {
                stk_Loader.IsVisible = true;
                await refreshTokenApi();
                stk_Loader.IsVisible = false;
                GetLastDoseProtocol();
            }
        }
        catch (Exception ex)
        {
            var Messager = ex.Message;
            stk_Loader.IsVisible = false;
            if (Messager.Contains("Endpoint") || Messager.Contains("timed out"))
            {
                await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                return;
            }
            if (Messager.Contains("resolve host"))
            {
                await this.DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
                return;
            }
            await this.DisplayAlert(GlobalVariables.ElnoLin, Messager, "OK");
            return;
        }
        #endregion
    }
    //DoseLog ChangedDose radio buttons 
    private void ProtocolChangedDose()
    {
        // Builds the panel for the dose chosen with the radio buttons from patientDosageList.
        stk_Loader.IsVisible = true;
        stkChangedDose.Children.Clear();
        changedDoseNo = selectedRadioButton;
        #region 
        PatientProtocol patientProtocolTemp = new PatientProtocol();
        patientProtocolTemp.selectedDosage = new List<ProtocolDosage>();
        int doseNumberOld = 0;
        // Assumes entries with the same doseNumber sit next to each other. It collects the
        // matching run and stops at the first different number after it. Example: numbers
        // 1,1,2,2,3 with 2 selected give both 2 entries and stop at 3.
        foreach (ProtocolDosage dos in patientDosageList) //patientDosageList
        {
            // Convert.ToInt16 throws for numbers outside the short range or for text that is not a
            // number.
            var doseNumber = Convert.ToInt16(dos.doseNumber);
            if (selectedRadioButton == doseNumber)
            {
                patientProtocolTemp.protocolDoseNumber = dos.doseNumber;
                patientProtocolTemp.selectedDosage.Add(dos);
                doseNumberOld = doseNumber;
            }
            if (doseNumberOld != 0 && doseNumberOld != doseNumber)
            {
                doseNumberOld = 0;
                break;
            }
        }
        #endregion
        if (patientProtocolTemp.selectedDosage.Count > 0)
        {
            foreach (ProtocolDosage dos in patientProtocolTemp.selectedDosage)
            {
                // current_selectedDoseNo becomes the selected number, or 0 when no entry matched.
                current_selectedDoseNo = Convert.ToInt16(dos.doseNumber);
                var dosageTxt = new Label();
                var textToDis = "•  " + dos.doseFormulation + " - " + dos.quantity + " " + dos.doseUnit;
                dosageTxt.Text = textToDis;
                dosageTxt.Padding = new Thickness(10, 5, 0, 5);
                dosageTxt.FontSize = 15;
                dosageTxt.LineBreakMode = LineBreakMode.CharacterWrap;
                stkChangedDose.Children.Add(dosageTxt);
            }
        }
        else
        {
            current_selectedDoseNo = 0;
            var dosageTxt = new Label();
            dosageTxt.Text = "No dose selected";
            dosageTxt.Padding = new Thickness(0, 5, 0, 5);
            dosageTxt.FontSize = 15;
            dosageTxt.HorizontalTextAlignment = TextAlignment.Center;
            dosageTxt.HorizontalOptions = LayoutOptions.FillAndExpand;
            dosageTxt.VerticalOptions = LayoutOptions.CenterAndExpand;
            var horStack = new StackLayout();
            horStack.Orientation = StackOrientation.Horizontal;
            horStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            horStack.VerticalOptions = LayoutOptions.StartAndExpand;
            horStack.Children.Add(dosageTxt);
            stkChangedDose.Children.Add(horStack);
        }
        stk_Loader.IsVisible = false;
    }


    #endregion
}
