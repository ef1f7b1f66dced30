namespace ElnoLin
{
    public static class TextFormatter
    {
        /// <summary>The countdown label's text: hours, minutes and seconds, two digits each.</summary>
        public static string FormatTime(string time)
        {
            return string.Join(":", time.Split(':').Select(part => part.Trim().PadLeft(2, '0')));
        }
    }
}
