namespace ElnoLin
{
    public partial class DoseScreen : ContentPage
    {
        public DoseScreen(Patient patient)
        {
        }
    }
}
