/*
 * Builds a modal alert with a heading, a description, an optional image and up to three buttons,
 * hiding each button whose text is null or empty; the pressed button stores "OK", "NO" or "Log" in
 * ResAns and closes the modal.
 */
namespace ElnoLin;

public partial class AlertPage : ContentPage
{
    public string ResAns { get; set; }
    public AlertPage(string Heading, string Description, string btnOKtext, string btnNotext, string btnLogtext, bool isImg)
    {
        InitializeComponent();
        // Starts empty, so a value appears only once a button handler sets it.
        ResAns = "";
        lblHeading.Text = Heading;
        lblDescription.Text = Description;
        if (string.IsNullOrEmpty(btnOKtext))
        {
            btnOK.Text = "";
            btnOK.IsVisible = false;
        }
        else
        {
            btnOK.Text = btnOKtext;
            btnOK.IsVisible = true;
        }
        if (string.IsNullOrEmpty(btnNotext))
        {
            btnNo.Text = "";
            btnNo.IsVisible = false;
        }
        else
        {
            btnNo.Text = btnNotext;
            btnNo.IsVisible = true;
        }
        if (string.IsNullOrEmpty(btnLogtext))
        {
            btnLog.Text = "";
            btnLog.IsVisible = false;
        }
        else
        {
            btnLog.Text = btnLogtext;
            btnLog.IsVisible = true;
        }
        // The watch image shows only when isImg is true.
        imgWatch.IsVisible = isImg;
    }
    private async void btnOK_Clicked(object sender, EventArgs e)
    {
        ResAns = "OK";
        // ResAns is set before popping, so it already holds the answer when the modal closes.
        await Application.Current.MainPage.Navigation.PopModalAsync();
    }

    private void btnNo_Clicked(object sender, EventArgs e)
    {
        ResAns = "NO";
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
    private void btnLog_Clicked(object sender, EventArgs e)
    {
        ResAns = "Log";
        Application.Current.MainPage.Navigation.PopModalAsync();
    }
}
