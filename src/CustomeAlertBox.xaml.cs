using Mopups.Services;

namespace ElnoLin;

public partial class CustomeAlertBox 
{
    private Patient pt1 = new Patient();

    public CustomeAlertBox(string Heading,string desc, string okbtn1, string okbtn2, Patient patient1)
	{
		InitializeComponent();

        // pt1 is never null after this, so the click handler can read pt1.id without a null check.
        pt1 = new Patient();
        if (patient1 != null)
        {
            pt1 = patient1;
        }

        lblHeading.Text = Heading;
        lblDescription.Text = desc;
        btnOK.Text = okbtn1;
        // The second button frame shows only when okbtn2 has text; empty or null leaves a single
        // button.
        if (!string.IsNullOrEmpty(okbtn2)) 
        {
            btnOK2.Text = okbtn2;
            frameDescription.IsVisible = true;
            return;
        }
        btnOK2.Text = okbtn2;
        frameDescription.IsVisible=false;
    }

    async void AlertbtnOK_Clicked(System.Object sender, System.EventArgs e)
    {
        await MopupService.Instance.PopAsync();


        // Pop runs first so the navigation below acts on the page under the popup. A patient with
        // an id opens the reaction screen; otherwise the current modal page closes.
        if (pt1.id != null)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new Reaction(pt1));
        }
        else
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }       
    }

    async void AlertbtnOK_Clicked2(System.Object sender, System.EventArgs e)
    {
        await Mopups.Services.MopupService.Instance.PopAsync();
    }

}
