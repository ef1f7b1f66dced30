using Mopups.Pages;

namespace ElnoLin
{
    public partial class VersionCheckAlert : PopupPage
    {
        public VersionCheckAlert()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Opens the app's store page; the popup stays until a new version is installed.
        /// </summary>
        async void btnUpdate_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://play.google.com/store/apps/details?id=" + Constants.Package_name);
        }
    }
}
