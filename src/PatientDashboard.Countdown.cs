/*
 * Runs a once-per-second countdown on the page's dispatcher, showing the time left in an
 * observation window that starts at a dose time and lasts a given number of minutes. Each tick
 * recomputes the remainder from the wall clock and writes it to Lbl_ObservTime. At zero it shows
 * an alert with the message and stops the shared stopWatch. The timer ends when that stopWatch
 * stops, when the field is replaced by another instance, or when dosingTime is empty.
 */
using Microsoft.Maui.Dispatching;
using Mopups.Pages;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Runtime;
using System.Security.Cryptography;

namespace ElnoLin;

public partial class PatientDashboard : ContentPage
{
    #region fun. to start timer namely DosingTimeMsg page's ObTimeLbl
    private async void StartCountdown(DateTime dose_dateTime, double obTime, string msg1)
    {
        double remainingTime = 0;

        remainingTime = obTime * 60;

        // Lbl_ObservTime must already hold three colon-separated integers, or Int16.Parse throws
        // before any timer starts.
        int hr = Int16.Parse(Lbl_ObservTime.Text.Split(':')[0]);
        int mm = Int16.Parse(Lbl_ObservTime.Text.Split(':')[1]);
        int sec = Int16.Parse(Lbl_ObservTime.Text.Split(':')[2]);

        // Holding this instance lets a later countdown, which assigns a new stopWatch, end this
        // one at its next tick.
        var countdownWatch = stopWatch;
        Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
        {
            if (countdownWatch != stopWatch)
                return false;
            if (!String.IsNullOrEmpty(dosingTime))
            {
                if (remainingTime >= 0)
                {
                    TimeSpan ts = stopWatch.Elapsed;
                    string hh = string.Format("{0:00}", ts.Hours);
                    string mins = string.Format("{0:00}", ts.Minutes);
                    string ss = string.Format("{0:00}", ts.Seconds);

                    hr -= Int16.Parse(hh);
                    mm -= Int16.Parse(mins);
                    sec -= Int16.Parse(ss);

                    #region test
                    // The values above are replaced here. Hours, Minutes and Seconds are TimeSpan
                    // components, so past the end they turn negative and are clamped to zero
                    // below. Example: dose 10:00, obTime 5, now 10:05:30 gives −30 seconds, shown
                    // as 00:00:00.
                    TimeSpan remainingTimes = (dose_dateTime.AddMinutes(obTime)) - DateTime.Now;
                    hr = remainingTimes.Hours;
                    mm = remainingTimes.Minutes;
                    sec = remainingTimes.Seconds;
                    #endregion

                    if (hr < 0)
                        hr = 0;
                    if (mm < 0)
                        mm = 0;
                    if (sec < 0)
                        sec = 0;

                    if (hr == 0 && mm == 0)
                    {
                        if  (dose_dateTime.TimeOfDay.TotalSeconds + (obTime * 60) - DateTime.Now.TimeOfDay.TotalSeconds <= 0)
                            sec = 0;
                    }

                    string elapsedTime = string.Format("{0:00}:{1:00}:{2:00}", hr, mm, sec);
                    MainThread.BeginInvokeOnMainThread(() =>  Lbl_ObservTime.Text = elapsedTime);

                    if (hr == 0 && mm == 0 && sec == 0)
                    {
                        DisplayAlert(GlobalVariables.ElnoLin, msg1, "OK");
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Lbl_ObservTime.Text = "00:00:00";
                        });
                        MainThread.BeginInvokeOnMainThread(() => {
                            lbl_obTimeMsg.Text = msg1;
                        });
                        // Stopping here makes the check below end the timer on this same tick.
                        stopWatch.Stop();
                    }
                }
                if (!stopWatch.IsRunning)
                {
                    // Stop the timer
                    return false;
                }

                return true;
            }

            Lbl_ObservTime.Text = "00:00:00";
            lbl_obTimeMsg.Text = "";
            return false;
        });
    }

    #endregion fun. to start timer namely DosingTimeMsg page's ObTimeLbl

}
