using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Dallanex;


namespace ElnoLin;
public partial class App : Microsoft.Maui.Controls.Application
{


    public App()
    {
        InitializeComponent();
        EntryHandler.Mapper.AppendToMapping("CustomEntry", (handler, view) =>
        {
#if ANDROID
            handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            EditTextExtensions.UpdatePlaceholderColor(handler.PlatformView, Colors.Grey);
            EditTextExtensions.UpdateTextColor(handler.PlatformView, Colors.Black);
            handler.PlatformView.Background = null;                 
#endif
        });

        if (!string.IsNullOrEmpty(GlobalVar.RegId))
        {
            Preferences.Set(Cryptography.Encryption("registrationId"), Cryptography.Encryption(GlobalVar.RegId));
        }

        if (Preferences.ContainsKey("loginStatus"))
        {
            if (Preferences.Get("loginStatus", "") == "1")
            {
                var exp = Setting.SubExpirationDate.ToString();

                if (string.IsNullOrEmpty(exp) || (exp != "" && Convert.ToDateTime(exp) < DateTime.UtcNow))
                {
                    Setting.IsValidPurchase = "false";
                    MainPage = new MainPage(true);
                }
                else
                {
                    MainPage = new PatientDashboard(true, "0","0");
                }

               
            }
            else
            {
                MainPage = new MainPage(true);
            }
        }
        else
        {
            MainPage = new MainPage(true);
        }
    }

    public void OpenPage(string type1, string patientid)
    {
        if (Preferences.ContainsKey("loginStatus"))
        {
            if (Preferences.Get("loginStatus", "") == "1")
            {
                var exp = Setting.SubExpirationDate.ToString();

                if (exp != "" && Convert.ToDateTime(exp) < DateTime.UtcNow)
                {
                    Setting.IsValidPurchase = "false";
                    MainPage = new MainPage(true);
                }
                else
                {
                    MainPage = new PatientDashboard(true, type1, patientid);
                }
            }
            else
            {
                MainPage = new MainPage(true);
            }
        }
        else
        {
            MainPage = new MainPage(true);
        }
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }

    public void showalert(Dictionary<object, object> aps, string fullmsg1)
    {
        try
        {
            Console.WriteLine("got notification {0}", aps);

            if (fullmsg1.Contains("messageFrom"))
            {
                if (fullmsg1.Contains("payload"))
                {
                    if (aps.ContainsKey("description") || aps.ContainsKey("messageFrom.payload.description"))
                    {
                        var message = aps[aps.ContainsKey("description") ? "description" : "messageFrom.payload.description"].ToString();

                        if (aps.ContainsKey("title") || aps.ContainsKey("messageFrom.payload.title"))
                        {
                            var Title = aps[aps.ContainsKey("title") ? "title" : "messageFrom.payload.title"].ToString();
                            if (message != null && Title != null && !string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(message))
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(Title, message, "OK");
                                });
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(fullmsg1))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(GlobalVariables.ElnoLin, fullmsg1, "OK");
                    });
                }
            }
            else if (aps.ContainsKey("aps.alert"))
            {
                if (aps["aps.alert"] != null)
                {
                    if (!string.IsNullOrEmpty(aps["aps.alert"].ToString()))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(GlobalVariables.ElnoLin, aps["aps.alert"].ToString(), "OK");
                        });
                    }
                }
            }
            else if (!string.IsNullOrEmpty(fullmsg1))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(GlobalVariables.ElnoLin, fullmsg1, "OK");
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
