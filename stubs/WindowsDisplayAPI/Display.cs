/*
 * Stand-in for the WindowsDisplayAPI package (not served): only the members the player's system
 * report reads, filled from what Windows Forms' Screen reports for each display.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace WindowsDisplayAPI
{
    public class Display
    {
        public string Adapter { get; private set; }
        public string CurrentSetting { get; private set; }
        public string DeviceName { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsAvailable { get; private set; }
        public bool IsGDIPrimary { get; private set; }
        public bool IsValid { get; private set; }
        public string SavedSetting { get; private set; }

        public static IEnumerable<Display> GetDisplays()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                string setting = screen.Bounds.Width + "x" + screen.Bounds.Height + " @ " + screen.BitsPerPixel + "bpp at (" + screen.Bounds.X + "," + screen.Bounds.Y + ")";
                yield return new Display
                {
                    Adapter = screen.DeviceName,
                    CurrentSetting = setting,
                    DeviceName = screen.DeviceName,
                    DisplayName = screen.DeviceName,
                    IsAvailable = true,
                    IsGDIPrimary = screen.Primary,
                    IsValid = true,
                    SavedSetting = setting
                };
            }
        }
    }
}
