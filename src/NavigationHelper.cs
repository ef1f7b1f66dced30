namespace ElnoLin
{
    public static class NavigationHelper
    {
        /// <summary>Pops modal pages until a page of type T is on top.</summary>
        public static async Task PopToSpecificPage<T>(INavigation navigation) where T : Page
        {
            while (navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] is not T)
            {
                await navigation.PopModalAsync();
            }
        }
    }
}
