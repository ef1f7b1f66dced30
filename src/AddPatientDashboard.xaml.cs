/*
 * Adjusts the dashboard's spacer and middle row on phones and opens the add-patient page as a
 * modal; a one-shot ModalPopping handler makes closing that page also close this dashboard.
 */
namespace ElnoLin;

public partial class AddPatientDashboard : ContentPage
{
    public AddPatientDashboard()
	{
        InitializeComponent();
        toolbarbackImage.Margin = Utils.backImgMargine();
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // Pixels divided by density gives device-independent units; e.g. 1600 / 2.0 = 800 is not
        // below 800, so the XAML sizes stay.
        var screenHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;
        // Tablets keep the XAML sizes.
        if (DeviceInfo.Idiom != DeviceIdiom.Tablet)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                BoxFirst.HeightRequest = 15;
                rowMid.Height = new GridLength(5, GridUnitType.Star);
            }
            else
            {
                if (screenHeight < 800)
                {
                    BoxFirst.HeightRequest = 10;
                    rowMid.Height = new GridLength(10, GridUnitType.Star);
                }
            }
        }
    }
    private void btnAddNewPatient_Clicked(object sender, EventArgs e)
    {
        Application.Current.ModalPopping += HandleModalPopping;
        Application.Current.MainPage.Navigation.PushModalAsync(new AddPateint());
    }
    private void BackBt_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    void HandleModalPopping(object sender, ModalPoppingEventArgs e)
    {
        // Unsubscribing first keeps the pop below from re-triggering this handler.
        Application.Current.ModalPopping -= HandleModalPopping;
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
}
