using Android.Media;
using Newtonsoft.Json;
using ElnoLin.Models;
using CalendarView.MAUI;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace ElnoLin
{
    [Microsoft.Maui.Controls.Xaml.XamlFilePath("Views\\DoseHistory.xaml")]
    public partial class DoseHistory : ContentPage
    {
    }
}
