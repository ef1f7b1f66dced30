namespace ElnoLin
{
    public class DeviceInfo
    {
        protected static DeviceInfo _instance;

        private double width;
        private double height;

        static DeviceInfo()
        {
            _instance = new DeviceInfo();
        }
        protected DeviceInfo()
        {
        }

        public static bool IsOrientationPortrait()
        {
            // False until SetSize has been called, because both sizes start at zero.
            return _instance.height > _instance.width;
        }

        public static void SetSize(double width, double height)
        {
            _instance.width = width;
            _instance.height = height;
        }
    }
}
