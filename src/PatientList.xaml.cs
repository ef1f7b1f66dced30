/*
 * Shows patients as a list of tappable cards, loaded page by page from a web API with a bearer
 * token read from encrypted preferences. BindPatientsListAPI fetches one page, appends it to
 * AllPatientList and follows nextPage by calling itself. Each of its calls ends by having
 * BindPatientList rebuild every card from the accumulated list. Card links open the profile page,
 * close this modal page with a chosen patient id, or ask to flip the patient's active flag through
 * a PATCH request, after which the list reloads. An Unauthorized reply hands control to
 * refreshTokenApi, which stores new tokens and reloads, or sends the user to SignIn when refresh
 * fails. HandleModalPopping is subscribed whenever a modal is pushed or this page is popped, and
 * it reloads from the first page when the add-patient or profile page closes.
 */
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Controls.Shapes;

namespace ElnoLin;

public partial class PatientList : ContentPage
{
/// <summary>
/// Reassigned at the start of each request method, and the Authorization header is set on that
/// fresh instance each time.
/// </summary>
HttpClient _client;
/// <summary>
/// Base list endpoint; BindPatientsListAPI adds ?page= followed by the server's nextPage value when
/// fetching later pages.
/// </summary>
string ListPatientURL = GlobalVariables.basicURL + "patient/list";
/// <summary>
/// The patient id is appended directly, e.g. id 42 gives ...patient/toggle-status/42, and the
/// request is sent as PATCH.
/// </summary>
string ActivePatientURL = GlobalVariables.basicURL + "patient/toggle-status/";
/// <summary>
/// Set to the tapped patient's id just before this page pops itself in btnDashboard_Clicked.
/// </summary>
public string PatientId { get; set; }
/// <summary>
/// Kept so HandleModalPopping can recognise the profile page by reference when it is popped.
/// </summary>
PatientProfileDetail PatientProfileDetailPage;
/// <summary>
/// Paging cursor. Empty means the next load starts at the first page and clears AllPatientList;
/// otherwise it holds the nextPage value from the last response.
/// </summary>
string nxtpage = "";
/// <summary>
/// Replaced by a new instance on each add tap, so the reference comparison in HandleModalPopping
/// matches the page actually pushed.
/// </summary>
AddPateint AddPateintPage = new AddPateint();
/// <summary>
/// Accumulates patients across pages; BindPatientList draws its cards from this list.
/// </summary>
List<Patient> AllPatientList = new List<Patient>();
public PatientList()
{
    InitializeComponent();
    nxtpage = "";
    // MainDisplayInfo.Height is in pixels, and dividing by Density gives device-independent units,
    // e.g. 2400 px at density 3 is 800, so the loader overlay covers the full screen height.
    Microsoft.Maui.Devices.DisplayInfo mainDisplayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
    double screenheight = mainDisplayInfo.Height / mainDisplayInfo.Density;
    stk_Loader.HeightRequest = screenheight;
    // Not awaited, so the constructor finishes and the page appears while the first page is still
    // being fetched, with the loader showing.
    BindPatientsListAPI();

    if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
    {
        // Tablets get a 25:50:25 star split, so the middle column takes half the width.
        midcol1.Width = new GridLength(25, GridUnitType.Star);
        midcol2.Width = new GridLength(50, GridUnitType.Star);
        midcol3.Width = new GridLength(25, GridUnitType.Star);
    }

}

/// <summary>
/// Rebuilds the whole list from AllPatientList by removing every existing card, then adding one
/// card plus a 10-unit spacer per patient, in list order. It runs at the end of each
/// BindPatientsListAPI call, so after several pages the earlier cards are drawn again each time.
/// </summary>
private void BindPatientList()
{
    stk_Loader.IsVisible = true;
    stkPatientList.Children.Clear();
 
    for (int i = 0; i < AllPatientList.Count; i++)
    {
       Patient patient = AllPatientList[i];
      
       // Card layout: a round avatar on the left, then a column with the status icon and full name
       // above a row of text links.
       CustomFrame customFrame = new CustomFrame(){ Padding=1,
       BackgroundColor = Colors.White, CornerRadius=15, HeightRequest = 90 
       };
       HorizontalStackLayout hstkAssignedList = new HorizontalStackLayout();
       hstkAssignedList.HorizontalOptions = LayoutOptions.StartAndExpand;
       hstkAssignedList.Padding = new Thickness(6, 1, 3, 1);
    
              Frame frame = new Frame  
            {  
            CornerRadius=30,
            HeightRequest = 60,
            WidthRequest = 60,  
            BorderColor=Colors.White, 
            HasShadow = false,  
            HorizontalOptions = LayoutOptions.StartAndExpand, 
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding=new Thickness(0,0,0,0), 
            BackgroundColor=Colors.White  };  
               
              Microsoft.Maui.Controls.Image userimg = new Microsoft.Maui.Controls.Image();
              // An empty imgurl means the response had no image object, so a bundled placeholder
              // is shown instead.
              if(String.IsNullOrEmpty(patient.imgurl))
              userimg.Source = "user.png";
              else
              userimg.Source = patient.imgurl;
              userimg.Aspect = Aspect.AspectFill;
              // The ellipse centred at (30,30) with radius 30 fits the 60x60 frame exactly, so the
              // photo is cropped to a circle.
              userimg.Clip = new EllipseGeometry { Center = new Microsoft.Maui.Graphics.Point(30, 30),RadiusX=30,RadiusY=30};
            frame.Content = userimg;
            hstkAssignedList.Children.Add(frame);

               VerticalStackLayout VStkAssigned = new VerticalStackLayout();
               VStkAssigned.HorizontalOptions = LayoutOptions.StartAndExpand;
               VStkAssigned.VerticalOptions = LayoutOptions.StartAndExpand;
               VStkAssigned.Padding = new Thickness(10, 12, 0, 0);
               VStkAssigned.BackgroundColor = Colors.White;
              
               HorizontalStackLayout HStkassign = new HorizontalStackLayout();
               HStkassign.HorizontalOptions = LayoutOptions.FillAndExpand;
               HStkassign.VerticalOptions = LayoutOptions.StartAndExpand;
               HStkassign.Padding = new Thickness(0, 12, 0, 0);
               HStkassign.Margin = new Thickness(0, 0, 0, 10);
               HStkassign.BackgroundColor = Colors.White;
               Microsoft.Maui.Controls.Image activeimg = new Microsoft.Maui.Controls.Image();
               // isActive holds the string form of the API value, so both 'true' and 'True' count
               // as active. Anything else, including an empty string, counts as inactive and gets
               // the cross icon.
               if(patient.isActive=="true" || patient.isActive=="True")
               activeimg.Source = "check_circle.png";
               else
               activeimg.Source = "cross_circle.png";   
               activeimg.HeightRequest = 15;
               activeimg.WidthRequest = 15;
               activeimg.Margin=new Thickness(0,0,5,0);
               activeimg.HorizontalOptions = LayoutOptions.StartAndExpand;
               HStkassign.Children.Add(activeimg);
               
               Label lbl1 = new Label();
               lbl1.TextColor = Colors.Black;
               lbl1.Text = patient.firstName + " " + patient.lastName;
               lbl1.Margin=new Thickness(3,0,0,0);
               lbl1.HorizontalOptions = LayoutOptions.StartAndExpand;
               HStkassign.Children.Add(lbl1);
               VStkAssigned.Children.Add(HStkassign);

              
                StackLayout StkButton = new StackLayout();
                StkButton.Orientation = StackOrientation.Horizontal;
                StkButton.HorizontalOptions = LayoutOptions.StartAndExpand;
                StkButton.Padding = new Thickness(10, 0, 0, 0);
                StkButton.BackgroundColor = Colors.White;
                Label lblDQ = new Label();
                lblDQ.Text = "Dashboard";
                  lblDQ.TextColor = Colors.Teal;
                lblDQ.HorizontalOptions = LayoutOptions.StartAndExpand;
                TapGestureRecognizer tapGestureRecognizert = new TapGestureRecognizer();

                // Each lambda captures its own patient, declared inside the loop, so every card's
                // tap acts on that card's patient.
                tapGestureRecognizert.Tapped += (s, e) =>
            {
                // handle the tap
               btnDashboard_Clicked(patient.id);
            };
                tapGestureRecognizert.CommandParameter = patient.id;
                lblDQ.GestureRecognizers.Add(tapGestureRecognizert);
                lblDQ.FontSize = 14;
                // Only active patients get a Dashboard link; for inactive ones the row starts with
                // the Reactivate link.
                if(patient.isActive=="true" || patient.isActive=="True")
                StkButton.Children.Add(lblDQ);

                    // This 8-unit gap separates Dashboard from Deactivate and is added only when
                    // Dashboard is.
                    BoxView btnBordSpace = new BoxView();
                    btnBordSpace.WidthRequest = 8;
                    btnBordSpace.BackgroundColor = Colors.White;
                    Label lblDA = new Label();
                    lblDA.Text = "Deactivate";
                    lblDA.FontSize = 14;
                     lblDA.TextColor = Colors.Teal;
                    TapGestureRecognizer tappedEventDA = new TapGestureRecognizer();
                    tappedEventDA.CommandParameter = patient.id;
                    // The argument passed is the state to switch to. An active patient's link
                    // sends 'False'; an inactive one's sends 'True' and is relabelled Reactivate
                    // in red.
                    if(patient.isActive=="true" || patient.isActive=="True")
                    {
                    StkButton.Children.Add(btnBordSpace);
                    tappedEventDA.Tapped+=(s, e) =>
                    {
                    // handle the tap
                    btnActDeAct_Clicked(patient.id, "False", patient.Name);
                    };
                    }
                    else
                    {
                        tappedEventDA.Tapped+=(s, e) =>
                    {
                    // handle the tap
                    btnActDeAct_Clicked(patient.id, "True", patient.Name);
                    };
                      lblDA.Text = "Reactivate";
                      lblDA.TextColor = Color.FromArgb("#ee363e");
                    }
                    lblDA.GestureRecognizers.Add(tappedEventDA);
                    StkButton.Children.Add(lblDA);

                   // Always added, separating the status link from the Info or View link.
                   BoxView btnBordSpaceend = new BoxView();
                    btnBordSpaceend.WidthRequest = 8;
                    StkButton.Children.Add(btnBordSpaceend);
                    Label lblDH = new Label();
                    // The link does the same thing either way; only its wording changes with the
                    // active flag.
                    if(patient.isActive=="true" || patient.isActive=="True")
                    lblDH.Text = "Info";
                    else
                    lblDH.Text = "View";    
                    lblDH.TextColor = Colors.Teal;
                    lblDH.FontSize = 14;
                    TapGestureRecognizer tapGestureRecognizerh = new TapGestureRecognizer();
                    tapGestureRecognizerh.CommandParameter = patient.id;
                    // Passes both the id and the whole Patient object on to the profile page.
                    tapGestureRecognizerh.Tapped += (s, e) =>
                {
                // handle the tap
                btnInfo_Clicked(patient.id, patient);
                };
                lblDH.GestureRecognizers.Add(tapGestureRecognizerh);
                StkButton.Children.Add(lblDH);
                
                // On iOS screens shorter than 850 device-independent units the three links shrink
                // to 13 points. BoxFirst, a page-level element, is set to height 5 again on every
                // iteration.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Microsoft.Maui.Devices.DisplayInfo mainDisplayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
                    double screenheight = mainDisplayInfo.Height / mainDisplayInfo.Density;
                    if (screenheight < 850)
                    {
                        BoxFirst.HeightRequest = 5;
                        lblDQ.FontSize = 13;
                        lblDA.FontSize = 13;
                        lblDH.FontSize = 13;
                    }

                }


                VStkAssigned.Children.Add(StkButton);
               

                hstkAssignedList.Children.Add(VStkAssigned);

                customFrame.Content = hstkAssignedList;
                stkPatientList.Children.Add(customFrame);

                   BoxView BTMBordSpace = new BoxView();
                    BTMBordSpace.HeightRequest = 10;
                    stkPatientList.Children.Add(BTMBordSpace); 
           }           

              
// Hidden only after every card has been added.
stk_Loader.IsVisible = false;

        }

        /// <summary>
        /// Application-wide ModalPopping handler. A subscription made when pushing a page or
        /// popping this one is removed when one of the three known modals pops; any other modal
        /// popping leaves it subscribed.
        /// </summary>
        private void HandleModalPopping(object sender, Microsoft.Maui.Controls.ModalPoppingEventArgs e) 
        {  
            if (e.Modal == AddPateintPage)  
            {  
                Microsoft.Maui.Controls.Application.Current.ModalPopping -= HandleModalPopping;  
                // Clearing nxtpage and AllPatientList makes the reload start from page one, so the
                // list is fetched afresh after the add-patient page closes.
                nxtpage="";
                AllPatientList = new List<Patient>();
                BindPatientsListAPI();
            }  
            else if(e.Modal == PatientProfileDetailPage)  
            {  
                Microsoft.Maui.Controls.Application.Current.ModalPopping -= HandleModalPopping;  
                nxtpage="";
                AllPatientList = new List<Patient>();
                BindPatientsListAPI();
            }
            else if(e.Modal == this)
            {
                // When this page itself pops, only the subscription is dropped and no reload is
                // started.
                Microsoft.Maui.Controls.Application.Current.ModalPopping -= HandleModalPopping;
            }
        }  

/// <summary>
/// Fetches one page of patients. With nxtpage empty it starts over with an empty list; otherwise it
/// appends the page named by nxtpage. Being async void, callers cannot await it and carry on at
/// once.
/// </summary>
async void BindPatientsListAPI()
{
     stk_Loader.IsVisible = true;
    if(String.IsNullOrEmpty(nxtpage))
    {
    AllPatientList = new List<Patient>();
    }
    try
    {
            _client = new HttpClient();
        var uri = new Uri(string.Format(ListPatientURL, string.Empty));
        if(!String.IsNullOrEmpty(nxtpage))
        uri = new Uri(string.Format($"{ListPatientURL}?page={nxtpage}", string.Empty));
        // Both the preference key and the stored value are encrypted. The key name is encrypted to
        // find the entry, and the value is decrypted into the raw token sent as Bearer.
        string accesstoken=Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
        _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accesstoken);

               
                HttpResponseMessage responseList = await _client.GetAsync(uri);
                // The body is parsed before the status is checked, so error replies are also read
                // as JSON for their errors or message fields.
                var result = JsonConvert.DeserializeObject(responseList.Content.ReadAsStringAsync().Result);
                Console.WriteLine(result);
                                

                                JObject joResponse = JObject.Parse(result.ToString());
                                if(responseList.IsSuccessStatusCode)
                                {
                                    
         if(String.IsNullOrEmpty(nxtpage))
         {
        AllPatientList = new List<Patient>();
         }   
                      var total = (int)joResponse["total"];
                       var limit = (int)joResponse["limit"];
                        var from = (int)joResponse["from"];
                         var to = (int)joResponse["to"];
                         var cpage = joResponse["currentPage"].ToString();
                         var npage = joResponse["nextPage"].ToString();
                        // The server marks the last page with an empty or literal 'null' nextPage,
                        // which resets the cursor. For example, nextPage 3 stores '3' and the next
                        // call requests ?page=3.
                        if(String.IsNullOrEmpty(npage) || npage=="null")
                        nxtpage="";
                        else
                        nxtpage=npage;
                        JArray data = (JArray)joResponse["data"];

                            // pId numbers patients within this page only and restarts at 0 on each
                            // page, so PatientId is a position; the server id goes into id.
                            int pId = 0;
                            foreach (JObject root in data)
                            {
                                string img="";
                                // Only patients with an image object get its url; the others keep
                                // an empty imgurl and later show user.png.
                                if (root.ContainsKey("image"))
                            {
                                JObject joimg = JObject.Parse(root["image"].ToString());
                                img = joimg["url"].ToString();
                            }


                          AllPatientList.Add(new Patient
                        {
                            PatientId = pId.ToString(),
                            Name = root["firstName"].ToString()+ " "+ root["lastName"].ToString(),
                            id = root["id"].ToString(),
                            userId  = root["userId"].ToString(),
                            isActive  = root["isActive"].ToString(),
                            firstName  = root["firstName"].ToString(),
                            lastName  = root["lastName"].ToString(),
                            aka  = root["aka"].ToString(),
                            dob  = root["dob"].ToString(),
                            gender  = root["gender"].ToString(),
                            height  = root["height"].ToString(),
                            weight  = root["weight"].ToString(),
                            createdAt  = root["createdAt"].ToString(),
                            updatedAt  = root["updatedAt"].ToString(),
                            isVerifiedByPractice = root["isVerifiedByPractice"].ToString(),
                            isEmergencyPlanVerified  = root["isEmergencyPlanVerified"].ToString(),
                            imgurl  = img,
                            isProtocolAssigned  = root["isProtocolAssigned"].ToString()
                        });
                        pId++;
                            }

                            stk_Loader.IsVisible = false;
                             
                    // Follows the next page by calling itself. That call is not awaited, so this
                    // call's own BindPatientList still runs, and each page's call redraws the
                    // cards with whatever has arrived so far.
                    if(!String.IsNullOrEmpty(nxtpage))
                    BindPatientsListAPI();
                             
                                }
                                else
                                { 
                                   
                                
                            stk_Loader.IsVisible = false;
                            // A reply with an errors array shows one alert per message, in order;
                            // otherwise the single message field is used.
                            JArray errors = (JArray)joResponse["errors"];
                                if (errors != null)
                                    {
                                foreach (JObject root in errors)
                                {
                                   await DisplayAlert(GlobalVariables.ElnoLin,root["message"].ToString(),"OK");
                                    
                                }
                                    }
                                    else
                                    {
                                        var errmsg=joResponse["message"].ToString();
                                        // An Unauthorized message starts a token refresh, which
                                        // reloads the list itself on success. refreshTokenApi is
                                        // not awaited, so the loader is hidden again as soon as it
                                        // reaches its first await.
                                        if(errmsg.Contains("Unauthorized"))
                                        {
                                        stk_Loader.IsVisible = true;
                                        refreshTokenApi();
                                        stk_Loader.IsVisible = false;
                                        }
                                        else
                                        {
                                  await DisplayAlert(GlobalVariables.ElnoLin,errmsg,"OK");
                                    
                                        }
                                    }
                                }
      
    }  
    catch (Exception e)
    { 
       var errmsg=e.Message;
       stk_Loader.IsVisible = false;
                                        // An exception whose message mentions "Endpoint" shows the
                                        // generic error message and is not retried; clearing
                                        // nxtpage makes the next load start from the first page.
                                        if(errmsg.Contains("Endpoint"))
                                        {
                                        nxtpage="";
                                        await DisplayAlert(GlobalVariables.ElnoLin,GlobalVariables.ErrorMsg,"OK");
                                        }
                                         else if(errmsg.Contains("resolve host"))
                                       {
                               // A message about resolving the host is treated as no network and
                               // shows the internet error text; any other exception shows its own
                               // message.
                               await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg,"OK");
                                    
                                       }
                                           else
                                       {
                               await DisplayAlert(GlobalVariables.ElnoLin,errmsg,"OK");
                                    
                                       }
    }
    // Runs after success, server error and exception alike, so the cards always reflect
    // AllPatientList as it stands, which may be empty after a failed first page.
    BindPatientList();

}


/// <summary>
/// Stores the chosen patient id and closes this modal page. The ModalPopping handler is subscribed
/// here as well; it reloads only when the page being closed is the add-patient or profile page, and
/// unsubscribes when this page closes.
/// </summary>
void btnDashboard_Clicked(String patientid)
{
     PatientId=patientid;
    Microsoft.Maui.Controls.Application.Current.ModalPopping += HandleModalPopping;  
      Application.Current.MainPage.Navigation.PopModalAsync();
}

/// <summary>
/// Exchanges the stored refresh token for new tokens. On success both are re-encrypted into
/// preferences and the list reloads. On a failed reply or any exception, saveKeyValues_Reset is
/// called and the user is sent to SignIn.
/// </summary>
async void refreshTokenApi()
{
        try
        {
            _client = new HttpClient();
                var uri = new Uri(string.Format(GlobalVariables.basicURL + "user/refresh-access-token", string.Empty));
                string accesstoken=Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
                // The current access token is still sent as Bearer, alongside the refresh token in
                // the JSON body.
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accesstoken);

                var jsonReq = new Dictionary<string, string> {
               {  "refreshToken",  Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("refreshToken"),null).ToString()) }
                };

                var jsonData = new StringContent(JsonConvert.SerializeObject(jsonReq), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await _client.PostAsync(uri, jsonData);

                var result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                JObject joResponse = JObject.Parse(result.ToString());
                if (response.IsSuccessStatusCode)
                {
                    // Both tokens are stored under the same encrypted key names that the request
                    // methods read, so the following BindPatientsListAPI call uses the new access
                    // token.
                    Preferences.Set(Cryptography.Encryption("accessToken"), Cryptography.Encryption(joResponse["accessToken"].ToString()));
                     Preferences.Set(Cryptography.Encryption("refreshToken"), Cryptography.Encryption(joResponse["refreshToken"].ToString()));
                     BindPatientsListAPI();
                }
                else
                {
                    new refreshToken().saveKeyValues_Reset();
                        // Android replaces the whole main page with SignIn, while other platforms
                        // push SignIn as a modal over the current stack.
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
        catch (Exception e)
        {
         Console.WriteLine(e.Message);
              new refreshToken().saveKeyValues_Reset();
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


/// <summary>
/// isActive is the state being requested: 'True' or 'true' builds the Activate question and
/// anything else builds Deactivate. For example, 'False' for a patient shown as 'A B' asks Do you
/// want to Deactivate 'A B' ?. Only a Yes answer sends the change.
/// </summary>
async void btnActDeAct_Clicked(String pId, String isActive, String PName)
{
string titletxt="Do you want to Deactivate '"+PName+"' ?";
if(isActive=="true" || isActive=="True")
titletxt="Do you want to Activate '"+PName+"' ?";
var answer = await DisplayAlert(GlobalVariables.ElnoLin, titletxt, "Yes", "Cancel");
if(answer)
Active_DeactivePatient(pId, isActive);

}

/// <summary>
/// Sends the requested state as the only body field, e.g. {"isActive":"False"}, with PATCH to
/// toggle-status followed by the patient id.
/// </summary>
async void Active_DeactivePatient(String pId, String isActive)
{
    try
    {
          stk_Loader.IsVisible = true;
            _client = new HttpClient();
        var uri = new Uri(string.Format(ActivePatientURL+pId, string.Empty));
        string accesstoken=Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
        _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accesstoken);

                var jsonReq = new Dictionary<string, string> {
               {  "isActive",  isActive }
                };

                var request = new HttpRequestMessage(new HttpMethod("PATCH"),uri)
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(jsonReq), Encoding.UTF8, "application/json")
                    };

                HttpResponseMessage responseList = await _client.SendAsync(request);
                var result = JsonConvert.DeserializeObject(responseList.Content.ReadAsStringAsync().Result);
                Console.WriteLine(result);
                                

                                JObject joResponse = JObject.Parse(result.ToString());
                                if(responseList.IsSuccessStatusCode)
                                {
                                
                              stk_Loader.IsVisible = false;
                              var showmsg="Patient Deactivated successfully";
                              if(isActive=="true" || isActive=="True")
                              showmsg="Patient Activated successfully";
                         await DisplayAlert(GlobalVariables.ElnoLin,showmsg,"OK");
                                    
                                   // Reloads after the alert is closed. With nxtpage empty, as it
                                   // is once paging has finished, the list is rebuilt from the
                                   // first page.
                                   BindPatientsListAPI();
                                }
                                else
                                { 
                                     stk_Loader.IsVisible = false;     
                            JArray errors = (JArray)joResponse["errors"];
                                if (errors != null)
                                    {
                                foreach (JObject root in errors)
                                {
                                   await DisplayAlert(GlobalVariables.ElnoLin,root["message"].ToString(),"OK");
                                    
                                }
                                    }
                                    else
                                    {
                                        var errmsg=joResponse["message"].ToString();
                                        // As in the list load, an Unauthorized message triggers a
                                        // refresh. The refresh reloads the list but does not
                                        // resend this PATCH.
                                        if(errmsg.Contains("Unauthorized"))
                                        {
                                        stk_Loader.IsVisible = true;
                                        refreshTokenApi();
                                        stk_Loader.IsVisible = false;
                                        }
                                        else
                                        {
                                  await DisplayAlert(GlobalVariables.ElnoLin,errmsg,"OK");
                                        }
                                    
                                    }
                                }
    }  
    catch (Exception e)
    { 
      var errmsg=e.Message;
      stk_Loader.IsVisible = false;
                                        // Here, as in BindPatientsListAPI, an "Endpoint" exception
                                        // shows the generic error message and is not retried.
                                        if(errmsg.Contains("Endpoint"))
                                       {
                                       await DisplayAlert(GlobalVariables.ElnoLin,GlobalVariables.ErrorMsg,"OK");
                                       }
                                       else
                                       {
                      await DisplayAlert(GlobalVariables.ElnoLin,errmsg,"OK");
                                    
                       }

    }
}
     /// <summary>
     /// Opens the profile page as a modal and subscribes the popping handler, which reloads the
     /// list from page one when this same page instance is popped.
     /// </summary>
     void btnInfo_Clicked(String patientid, Patient patient1)
        {
            PatientProfileDetailPage=new PatientProfileDetail(patientid, patient1);
            Microsoft.Maui.Controls.Application.Current.ModalPopping += HandleModalPopping;  
            Application.Current.MainPage.Navigation.PushModalAsync(PatientProfileDetailPage);
        }

         private void BackBt_Clicked(object sender, EventArgs e)
        {
            // Closes this page without setting PatientId, unlike btnDashboard_Clicked.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        
        private void btnAddNewPatient_Clicked(object sender, EventArgs e)
        {
            // A fresh page each time, stored in the field that HandleModalPopping compares
            // against.
            AddPateintPage=new AddPateint();
            Microsoft.Maui.Controls.Application.Current.ModalPopping += HandleModalPopping;  
            Application.Current.MainPage.Navigation.PushModalAsync(AddPateintPage);
        }

}
