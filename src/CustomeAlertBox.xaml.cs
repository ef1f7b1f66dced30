/*
 * Shows a popup alert with a heading, a description and one or two buttons, and keeps an optional
 * patient. The first button closes the popup and then either opens a Reaction page for a patient
 * with an id or closes the current modal page. The second button only closes the popup.
 */
using Mopups.Services;

namespace ElnoLin;

public partial class CustomeAlertBox 
{
    private Patient patient = new Patient();

    public CustomeAlertBox(string Heading,string desc, string okbtn1, string okbtn2, Patient patient1)
	{
		InitializeComponent();

        // patient is never null after this, so the click handler can read patient.id without a null check.
        patient = new Patient();
        if (patient1 != null)
        {
            patient = patient1;
        }

        lblHeading.Text = Heading;
        lblDescription.Text = desc;
        btnOK.Text = okbtn1;
        // A non-empty second label shows frameDescription; an empty or null one hides it.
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
        // The popup is closed first, so the navigation below acts on the page beneath it.
        await MopupService.Instance.PopAsync();


        // A patient with no id, such as the default one made when none was passed in, closes the
        // underlying modal page instead.
        if (patient.id != null)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new Reaction(patient));
        }
        else
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }       
    }

    async void AlertbtnOK_Clicked2(System.Object sender, System.EventArgs e)
    {
        await MopupService.Instance.PopAsync();
    }

}
