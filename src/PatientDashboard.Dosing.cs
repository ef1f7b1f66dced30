using ElnoLin;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElnoLin;

public partial class PatientDashboard : ContentPage
{

    #region Logic

    // Dose History Logic START
    private async void OnDoseHistoryClick()
    {
        // To check patient list status
        if (AllPatientList.Count > 0)
        {
            Patient patientSelect = new Patient();

            // To check if list has any patient selected or not
            if (lstView.SelectedItem != null)
            {
                // To check selected item is patient type or not
                if (lstView.SelectedItem.GetType() == typeof(Patient))
                {
                    patientSelect = new Patient();
                    // The selected item is used as is; the Patient created just before is
                    // discarded.
                    patientSelect = (Patient)lstView.SelectedItem;

                    // To redirect to dose history screen
                    await Application.Current.MainPage.Navigation.PushModalAsync(new DoseHistory(patientSelect));
                }
                else
                {
                    // A selected item of another type is reported with the dosing-verification
                    // message here, while the other actions report it as no patient.
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorDoseVerifiedPatient, "OK");
                }
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }
        }
        else
        {
            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }

    }
    // Dose History Logic END


    // Dose Logic START
    private async void OnDoseClick()
    {
        // To check patient list status
        if (AllPatientList.Count > 0)
        {
            Patient patientSelect = new Patient();

            // To check if list has any patient selected or not
            if (lstView.SelectedItem != null)
            {
                // To check selected item is patient type or not
                if (lstView.SelectedItem.GetType() == typeof(Patient))
                {

                    patientSelect = new Patient();
                    patientSelect = (Patient)lstView.SelectedItem;
                    bool answer = await DisplayAlert(GlobalVariables.ElnoLin, "You are about to log a dose for " + patientSelect.Name + ". If"
                        + " this is not the patient for whom you are intending to document a dose, please choose the correct patient from the drop"
                        + " down menu.", "OK", "CANCEL");

                    if (answer == true)
                    {
                        // These flags arrive as strings, so they are lower-cased and compared with
                        // "true"; a null flag throws here.
                        var is_active = patientSelect.isActive.ToLower();
                        var isVerifiedByPractice = patientSelect.isVerifiedByPractice.ToLower();
                        var isEmergencyPlanVerified = patientSelect.isEmergencyPlanVerified.ToLower();
                        var isProtocolAssigned = patientSelect.isProtocolAssigned.ToLower();
                        var isConfirmedByPatient = "false";
                        try
                        {
                            stk_Loader.IsVisible = true;
                            _client = new HttpClient();
                            // The patient id is appended before string.Format runs, so any braces in
                            // the base URL or id are read as format items; the string.Empty argument
                            // fills no placeholder otherwise.
                            var uri = new Uri(string.Format(this.GetPatientProtocolURL + patientSelect.id, string.Empty));
                            // Preferences keys are stored encrypted, so the lookup key is encrypted
                            // first and the stored value decrypted afterwards; a missing token makes
                            // Get return null and ToString throws here.
                            var getToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", getToken);
                            var getPatientProtocol = await _client.GetAsync(uri);


                            // The body is read and parsed before the status check, so an error
                            // response must still be JSON or parsing throws before the failure branch
                            // is reached.
                            var read = getPatientProtocol.Content.ReadAsStringAsync().Result;
                            var json1 = JsonConvert.DeserializeObject(read);
                            Console.WriteLine(json1.ToString());
                            var jo1 = JObject.Parse(json1.ToString());
                            stk_Loader.IsVisible = false;
                            // A failed protocol request leaves isConfirmedByPatient at "false", so the
                            // user is sent to the protocols prompt rather than shown a request error.
                            if (getPatientProtocol.IsSuccessStatusCode)
                            {
                                stk_Loader.IsVisible = false;
                                // Any one protocol confirmed by the patient is enough to allow dosing;
                                // an empty array leaves the flag false.
                                foreach (JObject patientprotocol in (JArray)jo1["patientProtocols"])
                                {
                                    if (patientprotocol["isConfirmedByPatient"].ToString().ToLower() == "true")
                                    {
                                        isConfirmedByPatient = "true";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A missing token, a failed request or a body that is not JSON ends here
                            // with an alert.
                            await ApiRequest.ShowException(this, stk_Loader, ex);
                            return;
                        }

                        // Dosing needs both an assigned protocol and a verified emergency plan;
                        // the active and practice-verified flags are read but do not take part in
                        // the decision.
                        if ( isProtocolAssigned == "true" && isEmergencyPlanVerified == "true")
                        {
                            if ( isConfirmedByPatient == "true")
                            {

                                // To Redirect to dose screen
                                await Application.Current.MainPage.Navigation.PushModalAsync(new DoseScreen(patientSelect));
                            }
                            else
                            {
                                bool answer2 = await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorConfirmedByPatient, "Go to Protocols", "Cancel");
                                if (answer2 == true) 
                                {
                                    await Application.Current.MainPage.Navigation.PushModalAsync(new ProtocolsPage(patientSelect));
                                }
                            }
                        }
                        else
                        {

                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorDoseVerifiedPatient, "OK");
                        }
                    }
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }
        }
        else
        {
            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }


    }
    // Dose Logic END


    // Time Logic START
    private void OnTimeClick()
    {
        // To check patient list status
        if (AllPatientList.Count > 0)
        {
            Patient patientSelect = new Patient();

            // To check if list has any patient selected or not
            if (lstView.SelectedItem != null)
            {
                // To check selected item is patient type or not
                if (lstView.SelectedItem.GetType() == typeof(Patient))
                {
                    // This action opens the reaction screen directly, without the confirmation and
                    // verification checks done in OnReactionClick.
                    patientSelect = (Patient)lstView.SelectedItem;

                    // To redirect to reation screen
                    Application.Current.MainPage.Navigation.PushModalAsync(new Reaction(patientSelect));
                }
                else
                {
                    // DisplayAlert is not awaited here, so the method returns before the alert is
                    // dismissed.
                    DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }
        }
        else
        {
            DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }
    }
    // Time Logic END



    // Reaction Logic START
    private async void OnReactionClick()
    {
        // To check patient list status
        if (AllPatientList.Count > 0)
        {
            Patient patientSelect = new Patient();

            // To check if list has any patient selected or not
            if (lstView.SelectedItem != null)
            {
                // To check selected item is patient type or not
                if (lstView.SelectedItem.GetType() == typeof(Patient))
                {
                    patientSelect = (Patient)lstView.SelectedItem;
                    bool answer = await DisplayAlert(GlobalVariables.ElnoLin, "You are about to log a reaction for " + patientSelect.Name + ". If"
                        + " this is not the patient for whom you are intending to document a reaction, please choose the correct patient from the"
                        + " drop down menu.", "OK", "CANCEL");

                    if (answer == true)
                    {
                        var is_active = patientSelect.isActive.ToLower();
                        var isVerifiedByPractice = patientSelect.isVerifiedByPractice.ToLower();
                        var isEmergencyPlanVerified = patientSelect.isEmergencyPlanVerified.ToLower();
                        var isProtocolAssigned = patientSelect.isProtocolAssigned.ToLower();
                      
                        // Logging a reaction needs a verified emergency plan and an assigned
                        // protocol, but no patient confirmation of a protocol.
                        if (isEmergencyPlanVerified == "true" && isProtocolAssigned == "true")
                        {
                            // To redirect to reaction screen
                            await Application.Current.MainPage.Navigation.PushModalAsync(new Reaction(patientSelect));
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorReactionVerifiedPatient, "OK");
                        }
                    }
                    
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
                }
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
            }
        }
        else
        {
            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.NoPatientErrorMsg, "OK");
        }


    }
    // Reaction Logic END


    private async void GetLastDoseProtocol(string patientId1)
    {
        // All countdown state is cleared before the request so a previous patient's timer text is
        // not shown while loading.
        stk_Loader.IsVisible = true;
        dosingTime = "";
        observationTime = "";
        Lbl_ObservTime.Text = "00:00:00";
        lbl_obTimeMsg.Text = "";
        stopWatch = new Stopwatch();
        try
        {
            if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
            {
                _client = new HttpClient();
                var uri = new Uri(string.Format(this.GetLastDoseProtocolURL + patientId1, string.Empty));

                var getToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", getToken);
                var getLastDose = await _client.GetAsync(uri);

                var read = getLastDose.Content.ReadAsStringAsync().Result;
                var json1 = JsonConvert.DeserializeObject(read);
                Console.WriteLine(json1.ToString());
                var jo1 = JObject.Parse(json1.ToString());
                stk_Loader.IsVisible = false;
                if (getLastDose.IsSuccessStatusCode)
                {
                    stk_Loader.IsVisible = false;
                    // A manual dose, when present, takes priority over the last logged dose as the
                    // start of the observation countdown.
                    JObject lastDose = (JObject)jo1["lastLoggedDose"];
                    if ( jo1.ContainsKey("lastManualDose"))
                    {
                        lastDose = (JObject)jo1["lastManualDose"];
                    }
					// dosingTime holds epoch seconds or milliseconds as text; StartClockTime tells
					// them apart by length.
					dosingTime = lastDose["dosingTime"].ToString();

                    JObject patObject = (JObject)lastDose["patientProtocol"];
                    Console.WriteLine(patObject);

                    if (patObject != null)
                    {
                        observationTime = patObject["observationTimeInMins"].ToString();

                        // A standalone reaction entry sets the observation time but starts no
                        // countdown, so the label keeps the reset "00:00:00".
                        if (lastDose["manualDoseEntry"].ToString() != "Standalone Reaction")
                        {
                            var doseTime = (dosingTime.Length == 10 ? DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(dosingTime)) : DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(dosingTime))).LocalDateTime;
                            if (doseTime.AddMinutes(Convert.ToDouble(observationTime)) > DateTime.Now)
                            {
                                stopWatch = Stopwatch.StartNew();
                                this.StartCountdown(doseTime, Convert.ToDouble(observationTime), "Observation Time completed.");
                            }
                            else
                            {
                                this.StartClockTime();
                            }
                        }
                        
                    }

                    

                }
                else
                {
                    stk_Loader.IsVisible = false;
                    // Only an "Unauthorized" message without an errors array triggers a token
                    // refresh; other failures end silently with the loader hidden.
                    if ((JArray)jo1["errors"] == null && jo1["message"].ToString().Contains("Unauthorized"))
                    {
                        stk_Loader.IsVisible = true;
                        // refreshTokenApi is called without await; once it has stored a new token it
                        // rebinds the list, whose selection asks for the last dose again.
                        this.refreshTokenApi();
                        stk_Loader.IsVisible = false;
                    }
                    stk_Loader.IsVisible = false;
                    return;
                }
            }
            else
            {
                // With no stored token a refresh is tried instead; on success it rebinds the list,
                // whose selection asks for the last dose again.
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception e1)
        {
            Console.WriteLine(e1.Message);
            stk_Loader.IsVisible = false;
        }
    }



    private void StartClockTime()
    {
        // A new Stopwatch is created on each call, so IsRunning below is always false; an earlier
        // dispatcher timer stops at its next tick, since stopWatch is no longer its own.
        stopWatch = new Stopwatch();
        string msg1 = "Observation Time completed.";
        Lbl_ObservTime.Text = "00:00:00";
        lbl_obTimeMsg.Text = "";
        if (!stopWatch.IsRunning)
        {
            double remainingTime = 0;

            // Getting the Dosing time
            var totalMillisec = Convert.ToInt64(dosingTime);
            TimeSpan dose_timespan = TimeSpan.FromMilliseconds(totalMillisec);
            DateTime dose_dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dose_dateTime = dose_dateTime.AddMilliseconds(totalMillisec);
            // A 10-digit value is taken as Unix seconds, anything else as milliseconds; for
            // example "1700000000" is seconds and "1700000000000" is milliseconds.
            if (dosingTime.Length == 10)
            {
                dose_dateTime = DateTimeOffset.FromUnixTimeSeconds(totalMillisec).LocalDateTime;
            }
            else
            {
                dose_dateTime = DateTimeOffset.FromUnixTimeMilliseconds(totalMillisec).LocalDateTime;
            }

            // Getting the oberservtion time
            int obTime = Convert.ToInt32(observationTime);
            

            // Getting current time
            DateTime nowTime = DateTime.Now;
            var dateTS = nowTime.Date;
            //If the observation ends after today's midnight, the remaining observation time is calculated.
            if (dose_dateTime.AddMinutes(obTime) > dateTS)
            //Checking the observation's end against today's date
            {
                //Calculation Time Of Completed Obser. Time, in minutes from today's midnight
                double obTimeForC_min = (dose_dateTime - dateTS).TotalMinutes + obTime;

                //Calculation Time Of Completed Current Time (Device time)
                double curTimeForC_min = DateTime.Now.TimeOfDay.TotalMinutes;

                //Comparing Obser Completed time and Device current time
                //If Comp Obser time > Device Time => Ocurring end of observ time will be calculated.
                if (obTimeForC_min > curTimeForC_min || obTimeForC_min == curTimeForC_min)
                {
                    remainingTime = 0;
                    remainingTime = obTimeForC_min - DateTime.Now.TimeOfDay.TotalMinutes;
                    // Remaining time must be positive and below the full observation length, so a
                    // countdown only starts after the dose time and before it ends.
                    if (remainingTime < obTime && remainingTime > 0)
                    {
                        int hr = 0;
                        int sec = 60;

                        // Counted from today's midnight, so a dose at 23:30 with 60 minutes gives
                        // 1470 rather than wrapping to 30.
                        double total_dateTime = (dose_dateTime - dateTS).TotalMinutes + obTime;
                        double minLeft = total_dateTime - DateTime.Now.TimeOfDay.TotalMinutes;

                        // Convert.ToInt32 rounds to the nearest minute, so the shown countdown can
                        // be up to half a minute off the real end time.
                        int mm = Convert.ToInt32(minLeft);

                        stopWatch.Start();
                        // The callback fires every second and advances the displayed seconds by
                        // one each tick.
                        var clockWatch = stopWatch;
                        Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            if (clockWatch != stopWatch)
                                return false;
                            // hr starts at 0 and the whole remaining time is carried in mm; the
                            // text below takes the hours out of mm, e.g. 90 minutes left shows as
                            // 01:29:01.
                            if (hr == 0 && mm == 0 && sec == 60)
                            {
                                stopWatch.Stop();
                                // To change the text to msg1 after obervation time is over
                                MainThread.BeginInvokeOnMainThread(() => lbl_obTimeMsg.Text = msg1);
                                MainThread.BeginInvokeOnMainThread(() => Lbl_ObservTime.Text = "");
                                return false;
                            }
                            else
                            {
                                if (sec == 60)
                                {
                                    if (mm == 0)
                                    {
                                        // When minutes run out hr goes negative, since hr is never
                                        // above zero here; the stop test on hr == 0 then cannot
                                        // match again.
                                        hr = hr - 1;
                                        mm = 60;
                                    }
                                    else
                                    {
                                        mm = mm - 1;
                                    }
                                    sec = 0;
                                }
                                sec = sec + 1;
                                string countDown = String.Format("{0:00}", hr + mm / 60) + ":" + String.Format("{0:00}", mm % 60) + ":" + String.Format("{0:00}", sec);
                                // To format the text to show
                                MainThread.BeginInvokeOnMainThread(() => Lbl_ObservTime.Text = TextFormatter.FormatTime(countDown));
                                MainThread.BeginInvokeOnMainThread(() => lbl_obTimeMsg.Text = "");
                                // Returning true keeps the dispatcher timer running; returning
                                // false above stops it.
                                return true; // True = Repeat again, False = Stop the timer
                            }
                        });
                    }
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => lbl_obTimeMsg.Text = msg1);
                MainThread.BeginInvokeOnMainThread(() => Lbl_ObservTime.Text = "");
            }
        }
    }


    // Asks the user whether to exit the application when back is pressed on Android
    protected override bool OnBackButtonPressed()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            //Do not run this code in main thread. This will freeze DisplayAlert prompt.
            Task.Run(async () => {
                //To display prompt in async manner
                if (await DisplayAlert("Do you want to exit the application?", "", "Yes", "No").ConfigureAwait(false))
                {
                    //If user pressed yes on prompt, run this operation on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() => {
                        //Close the application programatically
                        DependencyService.Get<MainPage.IAndroidMethods>().CloseApp();
                        // Closing is done through a platform service; calling the base handler
                        // inside the lambda has no effect on this method's result.
                        base.OnBackButtonPressed();
                    });
                }
            });
        }
        // Returning true always consumes the back press, so navigation back never happens through
        // this page on any platform.
        return true;
    }
    #endregion

}
