/*
 * Keeps a scale ratio for each screen, keyed by device name, and gives ratios relative to the
 * primary screen. Every screen present at startup is set to 1, and unknown or null screens also
 * give 1, so with only the values set here each relative ratio is 1 / 1 = 1.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace quant.Utils
{
    class ScreenHelper
    {
        private static Dictionary<string, double> ratioByScreenName;

        static ScreenHelper()
        {
            ratioByScreenName = new Dictionary<string, double>();

            foreach (var screen in Screen.AllScreens)
            {
                ratioByScreenName[screen.DeviceName] = 1;
            }
        }

        public static double GetRatioByScreen(Screen screen)
        {
            // Falls back to 1, so callers can multiply or divide without a special case for
            // screens added after startup.
            if (screen == null || !ratioByScreenName.ContainsKey(screen.DeviceName))
            {
                return 1;
            }
            return ratioByScreenName[screen.DeviceName];
        }

        public static double GetRatioByScreen(string screenName)
        {
            if (string.IsNullOrEmpty(screenName) || !ratioByScreenName.ContainsKey(screenName))
            {
                return 1;
            }
            return ratioByScreenName[screenName];
        }

        public static double GetRelativeRatioByScreen(Screen screen)
        {
            return GetRatioByScreen(screen) / GetRatioByScreen(Screen.PrimaryScreen);
        }

        public static double GetRelativeRatioByScreenName(string screenName)
        {
            return GetRatioByScreen(screenName) / GetRatioByScreen(Screen.PrimaryScreen.DeviceName);
        }
    }
}
