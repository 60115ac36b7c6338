/*
 * Holds the shared sizes, file paths and colors for the volume popup. AppCommon gives sizes in dp,
 * which MainView turns into pixels with Dp(). Resources builds the icon paths under the gadget's
 * resource folder, and ThemeColor supplies the background color and shadow that MainView applies.
 */
using Tizen.UI;

namespace VolumeGadget.Common
{
    static class AppCommon
    {
        // Main View 
        public static float MainViewPadding = 7.5f; // dp
        public static  Shadow MainViewLightBoxShadow = new Shadow()
        {
            BlurRadius = 8f,
            Color = new Color(0f, 0f, 0f, 0.16f),
            Offset = new Point(0f, 2f)
        };
        public static float MainViewWidth = 40; //dp
        public static float MainViewHeight = 220; //dp
        public static float IconSize = 27.5f; //dp
        public static float IconMargin = 7.5f; //dp
        public static float IconPadding = 4; //dp
    }

    public static class Resources
    {
        public const string LightPlatformThemeId = "org.tizen.default-light-theme";
        public const string DarkPlatformThemeId = "org.tizen.default-dark-theme";
        public const string LogTag = "VOLUME_APP";
        public static string GetThemePath()
        {
            return Tizen.Applications.Application.Current.DirectoryInfo.Resource + "themes/";
        }

        /// <summary>
        /// This is computed when Resources is initialized, and it reads VolumeGadget.Instance,
        /// which is set only in OnCreate. The const members such as LogTag are compiled in, so
        /// reading them does not trigger this initializer.
        /// </summary>
        public static string ImageDir = VolumeGadget.Instance.UIGadgetInfo.ResourcePath + "Images/";
        public static string MuteIconPath = ImageDir + "Mute_icon.png";
        public static string Volume1_33IconPath = ImageDir + "Volume_1-33.png";
        public static string Volume34_66IconPath = ImageDir + "Volume_34-66.png";
        public static string Volume67_100IconPath = ImageDir + "Volume_67-100.png";
    }

    public static class ThemeColor
    {
        // Main View
        public static Shadow PopupBoxShadow => AppCommon.MainViewLightBoxShadow;
        /// <summary>
        /// Each read parses the hex string again and returns a new Color.
        /// </summary>
        public static Color AppBackgroundColor => Color.FromHex("#1D1B20");
    }
}
