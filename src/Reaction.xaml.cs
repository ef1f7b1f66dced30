namespace ElnoLin
{
    public partial class Reaction : ContentPage
    {
        public Reaction(Patient patient)
        {
        }
    }
}
