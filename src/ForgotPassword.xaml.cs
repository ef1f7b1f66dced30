/*
 * Lets a user request a password reset by email. The constructor sizes the loader overlay and
 * adapts the layout to tablets or short phone screens, and each keystroke recolors the entry by an
 * email pattern check. One button works in two modes chosen by its text: "Submit" validates the
 * address and calls forgotAPI, which posts it as JSON. On a success status forgotAPI turns the
 * page into a confirmation and relabels the button "Back to Login", so the next press closes the
 * modal page. Failures are shown as alerts built from the reply's errors array or message, or from
 * the exception text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElnoLin;

public partial class ForgotPassword : ContentPage
{
    private HttpClient _client;
    /// <summary>
    /// Built once per page instance from the shared base address.
    /// </summary>
    String forgotPswdURL = GlobalVariables.basicURL + "user/forgot-password";
    public ForgotPassword()
    {
        InitializeComponent();
        // Reads Application.Current.MainPage, so a main page must already exist when this page is
        // constructed. The overlay takes that full height so it covers the screen while a request
        // runs.
        var appHeight = Application.Current.MainPage.Height;
        stk_Loader.HeightRequest = appHeight;
        btnSave.Text = "Submit";
        stk_Loader.IsVisible = false;
        txtUsername.TextChanged += HandleEmailTextChanged;

        // Tablets get larger fonts and images and a 25/50/25 star split for the middle columns.
        // Phones shorter than 800 units get compressed rows, with extra shrinking on iOS.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            RowMid5.Height = new GridLength(70, GridUnitType.Star);
            logoImg1.HeightRequest = 130;
            logoImg1.Margin = new Thickness(0, 5, 0, 5);
            ImgFrgt.WidthRequest = 169;
            ImgFrgt.HeightRequest = 137;
            lblRecover.FontSize = 25;
            lblRecoverPs.FontSize = 20;
            txtUsername.FontSize = 20;
            frmUsername.Margin = new Thickness(20,20,20,20);
            txtUsername.HeightRequest = 70;
            frmUsername.HeightRequest = 70;
            lblRecoverDesc.FontSize = 20;
            txtUsername.WidthRequest = 500;
            btnSave.WidthRequest = 300;
            lblRecoverDesc.Padding= new Thickness(0,20,0,20);
            stkiconFirstList.Padding = new Thickness(10,20,10,20);
            midcol1.Width= new GridLength(25, GridUnitType.Star);
            midcol2.Width= new GridLength(50, GridUnitType.Star);
            midcol3.Width= new GridLength(25, GridUnitType.Star);
        }
        else
        {
            if (appHeight < 800)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    BoxFirst.HeightRequest = 15;
                    ImgFrgt.HeightRequest = 100;
                    lblRecoverPs.Padding = new Thickness(0, 10, 0, 10);
                    lblRecoverDesc.Padding = new Thickness(0, 10, 0, 5);
                }  
                RowFirst2.Height = new GridLength(1, GridUnitType.Star);    
                RowFirst3.Height = new GridLength(1, GridUnitType.Star);              
            }  
        }
    }
    private void HandleEmailTextChanged(object sender, TextChangedEventArgs e)
    {
        string emailPattern = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,})$";
        bool isValidEmail = Regex.IsMatch(e.NewTextValue, emailPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        ((Entry)sender).TextColor = isValidEmail ? Colors.Black : Colors.Red;
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
       // The button text acts as the mode flag. It reads "Submit" until forgotAPI gets a success
       // status, and "Back to Login" after that.
       if(btnSave.Text == "Submit") {
            if (String.IsNullOrEmpty(txtUsername.Text))
            {
                DisplayAlert("Food Allery Fix", "Please fill email address", "OK");
                return;
            }
            else
            {
                string emailPattern = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,})$";
                bool isValidEmail = Regex.IsMatch(txtUsername.Text, emailPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                if (!isValidEmail)
                {
                    DisplayAlert("Food Allery Fix", "Please fill valid email", "OK");
                    return;
                }
                else
                {
                    // forgotAPI is async void, so this handler returns at once and the loader
                    // overlay signals the pending request.
                    forgotAPI();   
                }       
            }
        }
        else
        {
            if(btnSave.Text == "Back to Login") {
                Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }
    }

    /// <summary>
    /// Shows the loader, posts the address, parses the reply as a JSON object, and then updates the
    /// page or shows alerts. Each path hides the loader again, the catch included.
    /// </summary>
    private async void forgotAPI()
    {
        try
        {
            stk_Loader.IsVisible = true;
            _client = new();
            // The URL has no placeholder for the empty argument to fill.
            var uri = new Uri(string.Format(forgotPswdURL, string.Empty));

            // The request body is {"emailId": "<entered text>"}.
            var values = new Dictionary<string, string>
            {
                { "emailId", txtUsername.Text}
            };

            string json = JsonConvert.SerializeObject(values);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(uri, content);
            String replyText = response.Content.ReadAsStringAsync().Result;

            var replyJson = JsonConvert.DeserializeObject(replyText);
            Console.WriteLine(replyJson);

            // The reply is parsed before the status is checked. A body that is not a JSON object
            // makes JObject.Parse throw whatever the status, and control goes to the catch block.
            var reply = JObject.Parse(replyJson.ToString());
            if (response.IsSuccessStatusCode)
            {
                var resultVal =reply["message"].ToString();
                stk_Loader.IsVisible = false;
                lblRecoverPs.IsVisible = false;
                ImgFrgt.Source = "tick.png";
                ImgFrgt.WidthRequest = 80;
                ImgFrgt.HeightRequest = 80;

                // Tablets enlarge the tick image and give the confirmation area 60% of the main
                // page height.
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    ImgFrgt.WidthRequest = 120;
                    ImgFrgt.HeightRequest = 120;
                    btnSave.WidthRequest = 300;
                    FriconFirstList.Padding = new Thickness(40,40,40,40);
                    RowLast6.Height = new GridLength(2, GridUnitType.Star);
                    stkiconFirstList.HeightRequest = Application.Current.MainPage.Height* 0.6;
                }
                
                frmUsername.IsVisible = false;
                lblRecoverDesc.Text = resultVal;
                lblRecoverDesc.FontAttributes =  FontAttributes.Bold;
                lblRecoverDesc.Padding =  new Thickness(0, 15, 0, 5);
                lblRecoverDesc.HeightRequest = 120;

                // Switches the button into its second mode, so the next press pops the modal page.
                btnSave.Text = "Back to Login";
            }
            else
            {
                // If "errors" is absent the indexer yields null and so does the cast, and the
                // top-level "message" is shown instead. Each error's message gets its own alert,
                // one after another.
                var resultArray = (JArray)reply["errors"];
                if(resultArray != null) {
                    if(replyJson.ToString().Contains("data")) {
                        string resultVals;
                        stk_Loader.IsVisible = false;
                        foreach(JObject error in resultArray)
                        {
                            resultVals = error["message"].ToString();
                            await DisplayAlert(GlobalVariables.ElnoLin, resultVals, "OK");
                        }                       
                    }
                    else
                    {
                        string resultVals;
                        stk_Loader.IsVisible = false;
                        foreach(JObject error in resultArray)
                        {
                            resultVals = error["message"].ToString();
                            await DisplayAlert(GlobalVariables.ElnoLin, resultVals, "OK");
                        }           
                    }                    
                }
                else
                {
                    stk_Loader.IsVisible = false;
                    string resultVals =reply["message"].ToString();
                    await DisplayAlert(GlobalVariables.ElnoLin, resultVals, "OK");
                }                                      
            }
        }
        catch (Exception ex)
        {                
            string getMsg = ex.Message;
            stk_Loader.IsVisible = false;
            // Matches substrings of the exception message to choose an alert: the general error
            // text for "Endpoint", the internet-connection text for "resolve host", and the raw
            // message otherwise.
            if(getMsg.Contains("Endpoint")) {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
            }                
            else if(getMsg.Contains("resolve host")) {
                await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
            }
            else {
                await DisplayAlert(GlobalVariables.ElnoLin, getMsg, "OK");
            }               
        }
    }
    /// <summary>
    /// Closes the modal page without sending a request.
    /// </summary>
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
}
