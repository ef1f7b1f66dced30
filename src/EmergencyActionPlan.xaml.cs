using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using CalendarView;
using Microsoft.Maui.Storage;
#if IOS
using Foundation;
using UIKit;
using UserNotifications;
#endif

namespace ElnoLin;

public partial class EmergencyActionPlan : ContentPage
{
    public EmergencyActionPlan(Patient patientSelect, string PracticeEmergencyNo, List<string> treatments1, List<SymptomsModel> selectedSympList1, int doseLogObj1, string reactionTime, string dosingTime, bool isTimerRunning)
    {
        InitializeComponent();

        Thickness backBtnMargine = Utils.backImgMargine();
        toolbarEmergencyActionPlan.Margin = backBtnMargine;


        treatments = treatments1;
        patientSelected = patientSelect;
        LblPatientName.Text = "For " + patientSelect.Name;
        selectedSympList = selectedSympList1;
        doseLogObjectId = doseLogObj1;
        timerFlag = isTimerRunning;

        if (string.IsNullOrEmpty(PracticeEmergencyNo))
        {
            lblemergencyNo.Text = "911";
        }
        else
        {
            PracticeEmergencyNo = Convert.ToInt64(PracticeEmergencyNo).ToString("+#-###-###-####");
            lblemergencyNo.Text = PracticeEmergencyNo;
        }

        //On call practice emergency number
        var call = new TapGestureRecognizer();
        call.Tapped += (s, e) =>
        {
            Launcher.OpenAsync("tel:" + lblemergencyNo.Text);
        };
        lblemergencyNo.GestureRecognizers.Add(call);





        GetActionPlanData();

        LoadActionData();

        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            //Tablet
            midcol1.Width = new GridLength(25, GridUnitType.Star);
            midcol2.Width = new GridLength(50, GridUnitType.Star);
            midcol3.Width = new GridLength(25, GridUnitType.Star);
        }
        else
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                //Iphone X&XS = 812,Iphone XR&11 = 896
                if (height < 800)
                {
                    //below iphone x
                    BoxFirst.HeightRequest = 20;
                }
            }
            else
            {
                midcol1.Width = new GridLength(25, GridUnitType.Star);
                midcol2.Width = new GridLength(50, GridUnitType.Star);
                midcol3.Width = new GridLength(25, GridUnitType.Star);
            }
        }


        var dtNow = System.DateTime.Now;

        long reactionoriginalTimestamp;
        DateTime doseOriginalDateTime;
        DateTime reactionTimeOriginalDateTime;


        doseOriginalDateTime = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(dosingTime)).LocalDateTime;

        reactionoriginalTimestamp = Convert.ToInt64(reactionTime);
        reactionTimeOriginalDateTime = DateTimeOffset.FromUnixTimeMilliseconds(reactionoriginalTimestamp).LocalDateTime;

        classReacTime = reactionTimeOriginalDateTime;
        var diff = dtNow - doseOriginalDateTime;

        if (Math.Abs(diff.TotalHours) >= 12)
        {
            calender.SelectedDate = reactionTimeOriginalDateTime;
            calender.MaxSelectedDate = reactionTimeOriginalDateTime.AddDays(1);
            calender.MinSelectedDate = reactionTimeOriginalDateTime;
            dtPicker.Time = reactionTimeOriginalDateTime.TimeOfDay;
            dateObjFrmCalendar = reactionTimeOriginalDateTime;
            dateLabel.Text = reactionTimeOriginalDateTime.ToString("MMM dd, yyyy");
        }
        else
        {
            calender.SelectedDate = System.DateTime.Now;
            calender.MaxSelectedDate = System.DateTime.Now;
            calender.MinSelectedDate = System.DateTime.Now;
            dtPicker.Time = classReacTime.TimeOfDay;
            if (timerFlag)
                dtPicker.Time = DateTime.Now.TimeOfDay;
            dateObjFrmCalendar = DateTime.Now;
            var txtDate = System.DateTime.Now.Date.ToString("MMM dd, yyyy");
            dateLabel.Text = txtDate;
        }

        if (timerFlag)
            calendarStk.IsVisible = false;
        else
            calendarStk.IsVisible = true;

    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        await DisplayAlert("ElnoLin", "Please log the treament before closing the App.", "OK");
    }

    #region Action-Plan

    private HttpClient _client;
    List<EmergencyActionPlanModel> actionInfos = new List<EmergencyActionPlanModel>();
    List<EmergencyActionPlanModel> actionPlans = new List<EmergencyActionPlanModel>();
    Patient patientSelected = new Patient();
    List<string> treatments = new List<string>();
    List<SymptomsModel> selectedSympList = new List<SymptomsModel>();

    int doseLogObjectId;

    private void GetActionPlanData()
    {
        //Label text 
        var infoText = new string[]{"Based on your symptoms, the following interventions are recommended.",
                                            "If epinephrine is recommended, always give it FIRST!",
                                            "Don't hesitate to immediately administer epinephrine if symptoms are worsening or not responding to treatment."
                                            };

        actionInfos = new List<EmergencyActionPlanModel>();
        actionInfos.Clear();

        for (int i = 0; i < infoText.Length; ++i)
        {
            actionInfos.Add(new EmergencyActionPlanModel
            {
                iCount = i,
                id = (i + 1),
                title = infoText[i],
            });
        }

        actionPlans = new List<EmergencyActionPlanModel>();
        actionPlans.Clear();

        var epiIndex = treatments.FindIndex(x => x.Contains("Epinephrine"));
        if (epiIndex < treatments.Count && epiIndex >= 0)
        {
            var epiObj = treatments[epiIndex];
            treatments.RemoveAt(epiIndex);
            if (!epiObj.Contains("GIVE FIRST"))
            {
                epiObj += " GIVE FIRST!";
            }

            treatments.Insert(0, epiObj);
        }


        for (int i = 0; i < treatments.Count; ++i)
        {
            actionPlans.Add(new EmergencyActionPlanModel
            {
                iCount = i,
                id = (i + 1),
                title = treatments[i],
            });
        }

    }

    private void LoadActionData()
    {
        foreach (var item in actionInfos)
        {
            Label titleLabel = new Label
            {
                Text = item.title,
                TextColor = Colors.White,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };


            emergencyActionPlanStack.Children.Add(titleLabel);

            emergencyActionPlanStack.Children.Add(new BoxView
            {
                HeightRequest = 10,
            });
        }

        foreach (var item in actionPlans)
        {
            Label titleLabel = new Label
            {
                Text = item.title,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromArgb("#3b3c3d"),
                FontAttributes = FontAttributes.Bold,
            };


            emergencyActionPlanStack2.Children.Add(titleLabel);

            emergencyActionPlanStack2.Children.Add(new BoxView
            {
                HeightRequest = 10,
            });

        }
    }

    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }

    private async void treatmentGivenClicked(object sender, EventArgs e)
    {
        treatmentGivenBtn.IsEnabled = false;
        stk_Loader.IsVisible = true;
        var answ = await SetDoseAPI(selectedSympList);
        stk_Loader.IsVisible = false;
        treatmentGivenBtn.IsEnabled = true;
        if (answ)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new PostReactionInstruction(patientSelected, lblemergencyNo.Text));
        }
    }

    private async System.Threading.Tasks.Task<bool> SetDoseAPI(List<SymptomsModel> selectedSympList, bool retry = true)
    {
        var resultmsg = "";
        try
        {
            stk_Loader.IsVisible = true;
            _client = new HttpClient();

            var uri = new Uri(string.Format(SetTreatmentLogURL, string.Empty));

            var accessKey = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessKey);

            var treatmentArray = new List<Dictionary<string, object>>();
            foreach (var symptoms1 in selectedSympList)
            {
                var treatmentsGivenList = new List<Dictionary<string, object>>();
                foreach (var treatment1 in symptoms1.TreatmentList)
                {
                    if (string.IsNullOrEmpty(treatment1.treatmentId) || treatment1.treatmentId.Contains("null"))
                    {
                        treatment1.treatmentId = null;
                        await DisplayAlert(GlobalVariables.ElnoLin, "No treatment associatd with this reaction.", "OK");
                    }

                    if (string.IsNullOrEmpty(treatment1.emergencyPlanId) || treatment1.emergencyPlanId.Contains("null"))
                    {
                        treatment1.emergencyPlanId = null;
                    }

                    if (string.IsNullOrEmpty(treatment1.emergencyPlanDoseId) || treatment1.emergencyPlanDoseId.Contains("null"))
                    {
                        treatment1.emergencyPlanDoseId = null;
                    }

                    var treatmentEntry = new Dictionary<string, object>
                                         {
                                            { "treatmentId", treatment1.treatmentId},
                                            { "emergencyPlanId", treatment1.emergencyPlanId },
                                            {"emergencyPlanDoseId", treatment1.emergencyPlanDoseId }
                                         };
                    treatmentsGivenList.Add(treatmentEntry);

                }
                if(string.IsNullOrEmpty(symptoms1.reactionType))
                {
                    symptoms1.reactionType = "0";
                }
                var treatmentGiven = new Dictionary<string, object>
                                         {
                                            { "dosingConditionId", symptoms1.id},
                                            { "treatmentsGiven", treatmentsGivenList },
                                            { "reactionType", symptoms1.reactionType},
                                         };
                treatmentArray.Add(treatmentGiven);
            }

            var treatmentTime = "";

            try
            {
                if (timerFlag)
                {
                    var dtO = new DateTime(dateObjFrmCalendar.Year, dateObjFrmCalendar.Month, dateObjFrmCalendar.Day);
                    var dtObj = dtO.Add(dtPicker.Time ?? TimeSpan.Zero);

                    var ts = new DateTimeOffset(dtObj);
                    var milliseconds = ts.ToUnixTimeMilliseconds();
                    treatmentTime = milliseconds.ToString();
                }
                else
                {
                    treatmentTime = timeStampValueChanged;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            if (string.IsNullOrEmpty(treatmentTime))
            {
                var dtO = new DateTime(dateObjFrmCalendar.Year, dateObjFrmCalendar.Month, dateObjFrmCalendar.Day);
                var pickedTime = dtO.Add(dtPicker.Time ?? TimeSpan.Zero);

                var sincePicked = System.DateTime.Now - pickedTime;
                if (sincePicked.TotalHours < 12)
                {
                    var ts = new DateTimeOffset(System.DateTime.Now);
                    var milliseconds = ts.ToUnixTimeMilliseconds();
                    treatmentTime = milliseconds.ToString();
                }
                else
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Reaction time and treatment time should not be the same. Please change the time and try again.", "Ok");
                    return false;
                }
            }

            var stringPayload = JsonConvert.SerializeObject(new Dictionary<string, object>
                                                                  {
                                                                       { "doseLogId",doseLogObjectId },
                                                                       { "treatmentTime", treatmentTime },
                                                                       { "treatmentArray", treatmentArray}
                                                                        });

            var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

            var response = await _client.PostAsync(uri, httpContent);

            var data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(data);

            var jObject = Newtonsoft.Json.Linq.JObject.Parse(data.ToString());

            if (response.IsSuccessStatusCode)
            {
                string message = jObject["message"].ToString();
                return true;
            }
            else
            {
                stk_Loader.IsVisible = false;
                resultmsg = "Error";
                var jArray = (Newtonsoft.Json.Linq.JArray)jObject["errors"];
                if (jArray != null)
                {
                    foreach (Newtonsoft.Json.Linq.JObject root in jArray)
                    {
                        resultmsg = root["message"].ToString();
                        if (resultmsg.Contains("Endpoint") || resultmsg.Contains("timed out"))
                        {
                            resultmsg = "Endpoint";
                            await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
                        }
                    }
                }
                else
                {
                    resultmsg = jObject["message"].ToString();
                    if (resultmsg.Contains("Unauthorized"))
                    {
                        resultmsg = "Unauthorized";
                        stk_Loader.IsVisible = true;
                        // Once the token is renewed, the treatment is sent once more.
                        bool renewed = retry && await refreshTokenApi();
                        stk_Loader.IsVisible = false;
                        if (renewed)
                        {
                            return await SetDoseAPI(selectedSympList, false);
                        }
                    }
                    else
                    {
                        stk_Loader.IsVisible = false;
                        await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
                    }
                }
                return false;
            }
        }
        catch (Exception ex)
        {
            resultmsg = ex.Message;
            stk_Loader.IsVisible = false;
            if (resultmsg.Contains("Endpoint") || resultmsg.Contains("timed out"))
            {
                resultmsg = "Endpoint";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }
            else if (resultmsg.Contains("resolve host"))
            {
                resultmsg = "resolve host";
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, resultmsg, "OK");
            }
            return false;
        }
    }

    private async System.Threading.Tasks.Task<bool> refreshTokenApi()
    {
        try
        {
            _client = new HttpClient();

            var uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));

            var auth_token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth_token);

            var httpContent = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                                                                {
                                                                     {"refreshToken" , Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), null).ToString()) }
                                                                }), Encoding.UTF8, "application/json");

            var response = await _client.PostAsync(uri, httpContent);

            var data = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Console.WriteLine(response.StatusCode);

            var jObject = Newtonsoft.Json.Linq.JObject.Parse(data.ToString());

            if (response.IsSuccessStatusCode)
            {
                string apiaccesstoken = jObject["accessToken"].ToString();
                string apirefreshtoken = jObject["refreshToken"].ToString();

                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(apiaccesstoken));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(apirefreshtoken));
                return true;
            }
            else
            {
                refreshToken mainObj = new refreshToken();
                mainObj.saveKeyValues_Reset();

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Application.Current.MainPage = new SignIn();
                    stk_Loader.IsVisible = false;
                    return false;
                }
                await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                stk_Loader.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            refreshToken mainObj = new refreshToken();
            mainObj.saveKeyValues_Reset();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Application.Current.MainPage = new SignIn();
                stk_Loader.IsVisible = false;
                return false;
            }
            await Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
            stk_Loader.IsVisible = false;
        }
        return false;
    }

    #endregion Action-Plan

    #region Calendar Logic
    DateTime dateObjFrmCalendar = System.DateTime.Now;
    DateTime classReacTime = System.DateTime.Now;
    string SetTreatmentLogURL = GlobalVariables.basicURL + "dosing-treatments/add-given-treatment";
    private void calender_SelectionChanged(object sender, EventArgs e)
    {
        var pickedDate = (sender as CalendarView.MAUI.CalendarView).SelectedDate.Value;
        dateObjFrmCalendar = pickedDate.Add(dtPicker.Time ?? TimeSpan.Zero);
      
    }

    private async void ToggleCalendar(object sender, EventArgs e)
    {

        if (timerFlag)
        {
            await DisplayAlert(GlobalVariables.ElnoLin, "This functionality is not available while observation timer is running. Please try again after the current observation timer is expired.", "Ok");
            return;
        }

        if (calendarContainer.IsVisible)
        {

            calendarContainer.FadeTo(0, 400);
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(400), () =>
            {
                calendarContainer.IsVisible = false;
                dateLabelfrm.IsVisible = true;
                return false;
            });
            imageBtn.Source = "drop_down.png";
            outfrm.HorizontalOptions = LayoutOptions.FillAndExpand;
            outfrm.HasShadow = true;
            outfrm.Margin = new Thickness(0);
        }
        else
        {
            dateLabelfrm.IsVisible = false;
            calendarContainer.IsVisible = true;
            calendarContainer.FadeTo(1, 400);
            imageBtn.HorizontalOptions = LayoutOptions.CenterAndExpand;
            imageBtn.Source = "drop_down_up.png";
            outfrm.HorizontalOptions = LayoutOptions.Center;
            outfrm.HasShadow = true;
            outfrm.Margin = new Thickness(0, 3, 0, 3);
        }
    }

    bool timePickerfocusFlag;
    string timeStampValueChanged;
    bool timerFlag;
    private async void TimePicker_Clicked(object sender, EventArgs e)
    {
#if ANDROID
        var element = (dtPicker.Handler as Microsoft.Maui.Handlers.ITimePickerHandler).PlatformView;
        element.PerformClick();
#endif
        timePickerfocusFlag = true;
    }

    private void OnTimePickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        var currDateTime = System.DateTime.Now;
        var calenderDate = calender.SelectedDate;
        if (calenderDate != null)
        {
            var dtO = new DateTime(calenderDate.Value.Year, calenderDate.Value.Month, calenderDate.Value.Day);
            var dtObj1 = dtO.Add(dtPicker.Time ?? TimeSpan.Zero);
            var formattedDate = string.Format("{0: hh:mm tt}", dtObj1);
            timePickerLbl.Text = formattedDate + " ";


            if (timePickerfocusFlag)
            {
                if (currDateTime > dtObj1)
                {
                    formattedDate = string.Format("{0: hh:mm tt}", dtObj1);
                    timePickerLbl.Text = formattedDate + " ";
                    dateObjFrmCalendar = new DateTime(dateObjFrmCalendar.Year, dateObjFrmCalendar.Month, dateObjFrmCalendar.Day).Add(dtPicker.Time ?? TimeSpan.Zero);
                    if (dateObjFrmCalendar < classReacTime)
                    {
                        DisplayAlert(GlobalVariables.ElnoLin, "Treatment time cannot be before\u00A0Reaction\u00A0time.", "OK");
                        dtPicker.Time = classReacTime.TimeOfDay;
                        return;
                    }
                    var ts = new DateTimeOffset(dateObjFrmCalendar);
                    var milliseconds = ts.ToUnixTimeMilliseconds();
                    timeStampValueChanged = milliseconds.ToString();
                }
                else
                {
                    DisplayAlert(GlobalVariables.ElnoLin, "DateTime cannot be more than current DateTime.", "OK");
                    dtPicker.Time = currDateTime.TimeOfDay;
                    formattedDate = string.Format("{0: hh:mm tt}", currDateTime);
                    timePickerLbl.Text = formattedDate + " ";
                }
            }
        }

    }

    #endregion Calendar Logic

}
