/*
 * Keeps the latest width and height in one shared instance, built by the static constructor, so
 * any code can ask for the orientation.
 */
namespace ElnoLin
{
    public class DeviceOrientationInfo
    {
        protected static DeviceOrientationInfo _instance;

        private double width;
        private double height;

        static DeviceOrientationInfo()
        {
            _instance = new DeviceOrientationInfo();
        }
        protected DeviceOrientationInfo()
        {
        }

        public static bool IsOrientationPortrait()
        {
            // Equal sides count as landscape, and so does the state before SetSize is first
            // called, when both are zero.
            return _instance.height > _instance.width;
        }

        public static void SetSize(double width, double height)
        {
            _instance.width = width;
            _instance.height = height;
        }
    }
}
