/*
 * Shows one dose-history entry at a time, with either its reactions or its skip-dose details, and
 * lets the user add or edit a comment on it. BindDoseHistory or a row selection sets the shared
 * fields doseHistory, reactionList and selectedDoseHistoryList, then RenderReactionData and
 * RenderCommentField read them. The comment button's text acts as a mode flag that Button_Clicked
 * reads to decide between unlocking the entry and sending UpdateCommentApi's PATCH. When there is
 * no token or the server answers Unauthorized, refreshTokenApi is started; it either stores new
 * tokens or resets them and shows SignIn. The patient picker reloads history, and a double tap on
 * a row asks twice before deleting.
 */
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Maui.Graphics;

namespace ElnoLin;


public partial class DoseHistory : ContentPage
{
    /// <summary>
    /// Sends doseLogId and comment as a PATCH and returns the "updatedDoseLog" token on success;
    /// every other path returns null. The loader is shown here, and only the failure paths in this
    /// method hide it.
    /// </summary>
    private async Task<object> UpdateCommentApi(int doseLogId, string comment)
    {
        stk_Loader.IsVisible = true;

        try
        {
             
            // Preference key names are stored encrypted, so the name is encrypted before lookup,
            // while the stored value is decrypted separately.
            var tokenKey = Cryptography.Encryption("accessToken");
            if (Preferences.ContainsKey(tokenKey))
            {

                // A new client is created for each call and kept in the shared _client field, so
                // the bearer header set below applies only to this request.
                _client = new HttpClient();


                // UpdateComment is used as a format string; a {0} placeholder in it becomes empty,
                // otherwise the URL is unchanged.
                var uri = new Uri(string.Format(UpdateComment, string.Empty));

                var accessToken = Cryptography.Decryption(Preferences.Get(tokenKey, null).ToString());
                 _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new Dictionary<string, Object>()
                {
                  { "doseLogId", doseLogId
                    },
                  { "comment", comment
                    }
                };

                // Serialized as, for example, {"doseLogId":12,"comment":"felt fine"}.
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await _client.PatchAsync(uri, content);

                // The body is read synchronously via .Result, then reparsed as a JObject; a body
                // that is not a JSON object makes JObject.Parse throw, which lands in the catch
                // below.
                var content_string = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Console.WriteLine(content_string);

                JObject contentObject = JObject.Parse(content_string.ToString());

                if (response.IsSuccessStatusCode )
                {

                    // Called without await so the list reloads with the saved comment while the
                    // result returns at once.
                    GetDoseHistoryApi();

                   // The JObject indexer yields null for a missing property, so a success response
                   // without "updatedDoseLog" looks like a failure to Button_Clicked.
                   return contentObject["updatedDoseLog"];
                  
                }
                else
                {
                    stk_Loader.IsVisible = false;

                    // Error bodies come in two shapes: an "errors" array of objects with a
                    // "message", or a single top-level "message".
                    var errors = (JArray)contentObject["errors"];
                    if (errors != null)
                    {
                        foreach (var error in errors)
                        {
                            String message = ((JObject)error)["message"].ToString();

                            // Each timeout-like error is shown and then triggers a reload, on top
                            // of the reload after the branch, so the list can reload several
                            // times.
                            if (message.Contains("Endpoint") || message.Contains("timed out"))
                            {
                                // Endpoint request timed out
                                await DisplayAlert("ElnoLin", message, "OK");
                                GetDoseHistoryApi();

                            }
                            else
                            {
                                await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                            }

                        }

                    }
                    else
                    {
                        // If "message" is missing too, ToString on null throws and the catch block
                        // reports it.
                        String message = contentObject["message"].ToString();

                        if (message.Contains("Unauthorized"))
                        {
                            stk_Loader.IsVisible = true;
                            // refreshTokenApi is async void and not awaited, so the next line
                            // hides the loader as soon as the refresh reaches its first await.
                            refreshTokenApi();
                            stk_Loader.IsVisible = false;

                        }
                        else
                        {
                            await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
                        }                       
                    }
                    GetDoseHistoryApi();

                }
            }
            else
            {
                // With no stored token, refreshTokenApi's Preferences.Get(..., null).ToString()
                // throws, and its catch resets the saved values and shows SignIn.
                nxtpage = "";
                stk_Loader.IsVisible = true;
                refreshTokenApi();
                stk_Loader.IsVisible = false;
            }
            return null;
        }
        catch (Exception ex)
        {
            String msg = ex.Message;
            stk_Loader.IsVisible = false;

            // Exceptions are sorted by message text: timeouts reload silently, "resolve host" (no
            // network or DNS) shows the internet message, and anything else is shown raw.
            if (msg.Contains("Endpoint") || msg.Contains("timed out"))
            {
                // Endpoint request timed out
                GetDoseHistoryApi();

            }
            else if (msg.Contains("resolve host"))
            {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else
            {
                await DisplayAlert(GlobalVariables.ElnoLin, msg, "OK");
            }
            return null;


        }
    }

    /// <summary>
    /// Selects the first history entry by default; with an empty list it alerts and pops the
    /// current modal page.
    /// </summary>
    private async void BindDoseHistory()
    {
          stk_Loader.IsVisible = true;
          doseDetailLabel.IsVisible = false;

        if (DoseHistoryList.Count > 0)
        {
            ListViewHistory.ItemsSource = DoseHistoryList;
            doseHistoryFrameStk.IsVisible = true ;
            ListViewHistory.IsVisible = true; 
            stk_Loader.IsVisible = false;

            // doseHistory, reactionList and selectedDoseHistoryList must all be set before the two
            // render calls, which read them.
            this.doseHistory = DoseHistoryList[0];
            Console.WriteLine(doseHistory);

            this.reactionList = doseHistory.reactionDataList;
            Console.WriteLine(reactionList);

            this.selectedDoseHistoryList = new List<PatientDoseHistory>();
            // Always true here because the outer check already passed.
            if (DoseHistoryList.Count > 0 )
            {
                selectedDoseHistoryList.Add(DoseHistoryList[0]);

            }
             RenderReactionData();
            this.RenderCommentField();
        }
        else
        {
            // After the pop, execution continues and still shows the guide labels.
            await DisplayAlert("ElnoLin", "No dose history found.", "OK");
            await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();

        }
        stk_Loader.IsVisible = false;
        guideLabel.IsVisible = true;
        guideLabel2.IsVisible = true;

    }

    /// <summary>
    /// An existing comment is shown read-only with "Edit comment"; an empty one leaves the entry
    /// editable with "Add comment". The binding context tells Button_Clicked which dose log to
    /// update.
    /// </summary>
    private void RenderCommentField()
    {

        if (string.IsNullOrEmpty(this.doseHistory.comment))
        {
            commentEntryRef.Text = "";
            btnRef.Text = "Add comment";
            commentEntryRef.IsEnabled = true;
        }
        else
        {
            commentEntryRef.Text = doseHistory.comment;
            btnRef.Text = "Edit comment";
            commentEntryRef.IsEnabled = false;
        }
        commentEntryRef.BindingContext = this.doseHistory;
        commentStack.IsVisible = true;
    }


    /// <summary>
    /// Button text picks the action: "Add comment" or "Save" submits, and "Edit comment" unlocks
    /// the entry and relabels the button "Save". For an existing comment "ok", the first press
    /// gives "Save", and pressing Save with "ok" unchanged shows "Please update your comment."
    /// </summary>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        var data = commentEntryRef.BindingContext as PatientDoseHistory;

        if (data != null)
        {
            var id = data.id;

            Button button = sender as Button;

            if (button.Text == "Add comment" || button.Text == "Save")
            {


                if (string.IsNullOrEmpty(commentEntryRef.Text))
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Please enter a comment.", "Ok");
                    return;
                }

                // Compares against the bound entry's stored comment, so resubmitting identical
                // text is rejected before any request.
                if (commentEntryRef.Text == data.comment)
                {
                    await DisplayAlert(GlobalVariables.ElnoLin, "Please update your comment.", "Ok");
                    return;
                }

                var response = await UpdateCommentApi(id, commentEntryRef.Text);

                // Null covers every failure path of UpdateCommentApi, including the token refresh
                // and timeouts, so this generic alert can follow a more specific one.
                if (response != null)
                {
                    string text = "Your comment has been saved.";
                   ToastDuration duration = ToastDuration.Short;
                    double fontSize = 12;
                    var toast = Toast.Make(text, duration, fontSize);
                      await toast.Show(cancellationTokenSource.Token);

                }
                else
                {
                    // The alert task is discarded, so the entry is locked below without waiting
                    // for the user.
                    _ = DisplayAlert(GlobalVariables.ElnoLin, "Something went wrong! Please try again after sometime.", "Ok");
                }

                // The entry is locked and relabelled whether or not the save succeeded.
                commentEntryRef.IsEnabled = false;
                btnRef.Text = "Edit comment";
            }
            else if (button.Text == "Edit comment")
            {
                commentEntryRef.IsEnabled = true;
                btnRef.Text = "Save";
            }
        }

    }

    /// <summary>
    /// With reactions, the detail labels are filled from selectedDoseHistoryList[0]. Without
    /// reactions, details appear only for a skipped dose. The branch tests the reactionList field,
    /// while the content comes from selectedDoseHistoryList[0], which must be non-empty. Callers
    /// set both from the same entry beforehand.
    /// </summary>
    private void RenderReactionData()
    {
        doseDetailLabel.IsVisible = false;
        skipDoseDetailsStk.IsVisible = false;

        
        if (reactionList.Count > 0)
        {
        reactionStack.IsVisible = true;
            doseDetailLabel.IsVisible = true;
            doseReactionLabel.IsVisible = true;
            // Reloads the list from the selected entry, the same list callers already stored.
            reactionList = selectedDoseHistoryList[0].reactionDataList;

            reactionDetailsListStk.ItemsSource = reactionList;
            reactionDetailStack.IsVisible = true;
            Console.WriteLine();
            doseDatelbl.Text = selectedDoseHistoryList[0].doseDate;
            doseTimelbl.Text= selectedDoseHistoryList[0].doseTime;
            doseQtylbl.Text = selectedDoseHistoryList[0].quantityAndUnit;
            doselbl.Text = selectedDoseHistoryList[0].dose;
            doseReactionlbl.Text = selectedDoseHistoryList[0].reaction;

            // The frame takes the entry's own backgroundColor.
            doseDetailFrmlbl.BackgroundColor = selectedDoseHistoryList[0].backgroundColor;
        }
        else
        {
            reactionStack.IsVisible = false;
            reactionDetailStack.IsVisible = false;
            doseReactionLabel.IsVisible = false;

            // Only the exact dose text "Skip Dose" matches; any other entry without reactions
            // leaves both detail panels hidden.
            if (selectedDoseHistoryList[0].dose == "Skip Dose")
            {
                Console.WriteLine(selectedDoseHistoryList[0].skipDoseReasonId);

                // Reason ids outside "2".."9" show no reason.
                switch (selectedDoseHistoryList[0].skipDoseReasonId)
                {

                    case "2":
                        this.reason = "Sick";
                        break;

                    case "3":
                        this.reason = "Recent Reaction";
                        break;

                    case "4":
                        this.reason = "Schedule Conflict";
                        break;

                    case "5":
                        this.reason = "Post Vaccine";
                        break;

                    case "6":
                        this.reason = "1st day Antibiotics";
                        break;

                    case "7":
                        this.reason = "Post dental procedure";
                        break;

                    case "8":
                        this.reason = "Forgot";
                        break;

                    case "9":
                        this.reason = "Dosing Refusal";
                        break;

                    default:
                        this.reason = "";
                        break;
                }
                // Date and time are kept in fields as well as shown in labels.
                this.date = selectedDoseHistoryList[0].doseDate;
                this.time = selectedDoseHistoryList[0].doseTime;

                dateLabel.Text = date;
                timelabel.Text = time;
                reasonLabel.Text = reason;

                doseDetailLabel.IsVisible = true;
                skipDoseDetailsStk.IsVisible = true;
            }
        }


    }

    /// <summary>
    /// POSTs the stored refresh token, with the current access token as bearer. On success it
    /// stores both new tokens and rebuilds the patient list. On any failure or exception it resets
    /// saved values and shows SignIn. Being async void, callers cannot await it.
    /// </summary>
    private async void refreshTokenApi()
    {

        try
        {
            _client = new HttpClient();

            var uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));

            var accessToken = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var body = new Dictionary<string, string>()
            {
              { "refreshToken",Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"), null).ToString())
                }};

            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");



            HttpResponseMessage response = await _client.PostAsync(uri, content);


            var content_string = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

            JObject contentObject = JObject.Parse(content_string.ToString());

            if (response.IsSuccessStatusCode)
            {


                // Both the key name and the value are encrypted, matching reads that encrypt the
                // name and decrypt the value.
                Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(contentObject["accessToken"].ToString()));
                Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(contentObject["refreshToken"].ToString()));

                this.BindPatientsList();

            }
            else
            {
                new refreshToken().saveKeyValues_Reset();
                // On Android, SignIn replaces MainPage outright; elsewhere it is pushed modally
                // above the current stack.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage = new SignIn();
                    stk_Loader.IsVisible = false;
                }
                else
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                    stk_Loader.IsVisible = false;
                }

            }

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            new refreshToken().saveKeyValues_Reset();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Microsoft.Maui.Controls.Application.Current.MainPage = new SignIn();
                stk_Loader.IsVisible = false;
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new SignIn());
                stk_Loader.IsVisible = false;
            }

        }
    }

    /// <summary>
    /// Toggles the patient drop-down, with the arrow icon tracking its open state; nothing happens
    /// when there are no patients.
    /// </summary>
    private void PatientSelectBtn_Clicked(object sender, EventArgs e)
    {
        if (AllPatientList.Count > 0)
        {

            if (PatientLstView.IsVisible)
            {
                PatientLstView.IsVisible = false;
                PatientLstScrollView.IsVisible = false;
                DoseHistoryArrow.Source = "drop_down.png";

            }
            else
            {
                PatientLstView.IsVisible = true;
                PatientLstScrollView.IsVisible = true;
                DoseHistoryArrow.Source = "drop_down_up.png";

            }
        }

    }
    /// <summary>
    /// Choosing a Patient shows its name, stores its id and reloads history. Any other item type
    /// resets the button to "Select Patient" and clears practiceId. The drop-down closes in both
    /// cases, and this handler does not hide the loader it shows.
    /// </summary>
    private void PatientLstView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {

        ListView PatientView = (ListView)sender;
        if (PatientView.SelectedItem != null)
        {
            if (PatientView.SelectedItem.GetType() == typeof(Patient))
            {
                stk_Loader.IsVisible = true;

                patientSelected = (Patient)PatientView.SelectedItem;

                DoseHistoryBtn.Text = patientSelected.Name.ToString();
                patientId = patientSelected.id.ToString();

                GetDoseHistoryApi();

            }
            else
            {

                DoseHistoryBtn.Text = "Select Patient";
                patientSelected = new Patient();
                practiceId = "";


            }
            PatientLstView.IsVisible = false;
            PatientLstScrollView.IsVisible = false;
            DoseHistoryArrow.Source = "drop_down.png";

        }
    }

    private void ListViewHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {

        ListView doseHistoryView = (ListView)sender;
        if (doseHistoryView.SelectedItem != null)
        {
            if (doseHistoryView.SelectedItem.GetType() == typeof(PatientDoseHistory))
            {

                this.doseHistorySelected = (PatientDoseHistory)doseHistoryView.SelectedItem;
                this.doseHistory = (PatientDoseHistory)doseHistoryView.SelectedItem;

                // Filtering by id makes selectedDoseHistoryList[0] the first entry with the tapped
                // row's id, which the render methods rely on.
                this.selectedDoseHistoryList = DoseHistoryList.Where(each => each.id == doseHistorySelected.id).ToList();

                this.reactionList = this.selectedDoseHistoryList[0].reactionDataList;

                reactionStack.IsVisible = true;
                reactionDetailStack.IsVisible = true;

                Console.WriteLine(selectedDoseHistoryList);
                RenderReactionData();
                RenderCommentField();
            }
        }
      
    }


    private void ViewCell_Tapped(object sender, EventArgs e)
    {
        var viewCell = sender as ViewCell;
        if (viewCell != null)
        {
            var item = viewCell.BindingContext;
           }
    }

    /// <summary>
    /// Two taps within 500 ms count as a double tap, even on different rows: taps at 0 and 300 ms
    /// open the confirmations, taps at 0 and 600 ms do not. Both confirmations must be accepted
    /// before DeleteIncorrectDoseLogAPI is called, without await.
    /// </summary>
    private async void ListViewHistory_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        PatientDoseHistory selectedItem = (PatientDoseHistory)e.Item;


        // Check if the item has been tapped twice within a certain time interval
        if ((DateTime.Now - lastTappedTime).TotalMilliseconds < 500)
        {
             if (await DisplayAlert("Confirmation",$"Are you sure you want to delete the dose and associated reaction data from {selectedItem.doseDate} at {selectedItem.doseTime}?", "OK", "Cancel"))
            {
                if (await DisplayAlert("Confirmation",  $"The selection from {selectedItem.doseDate} at {selectedItem.doseTime} will be permanently deleted.", "OK", "Cancel"))
                {

                    DeleteIncorrectDoseLogAPI(selectedItem.id, selectedItem);
                }
            }
        }

        // Updated only after any dialogs close, so the next 500 ms window starts from that moment.
        lastTappedTime = DateTime.Now;
    }

}
