/*
 * Wraps WinForms Screen objects to give each display's bounds, working area, name and primary
 * flag, and offers static lookups by window, by point or for the primary screen. GetRect copies
 * rectangles unchanged, so all values stay in the coordinates Screen reports. GetMaximized
 * computes one rectangle that covers every display, and GetPrimary falls back to it when no screen
 * is flagged primary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Valvavel.WinPlayer.Utils
{
    public class WPFScreen
    {
        private readonly Screen screen;

        public static WPFScreen[] AllScreens()
        {
            List<WPFScreen> screens = new List<WPFScreen>();

            foreach (Screen screen in Screen.AllScreens)
                screens.Add(new WPFScreen(screen));

            return screens.ToArray();

        }

        public static WPFScreen GetScreenFrom(Form window)
        {
            Screen screen = System.Windows.Forms.Screen.FromControl(window);

            return new WPFScreen(screen);
        }

        public static WPFScreen GetScreenFrom(System.Drawing.Point point)
        {
            int x = point.X;
            int y = point.Y;

            System.Drawing.Point drawingPoint = new System.Drawing.Point(x, y);
            // FromPoint returns the nearest screen when the point lies on none.
            Screen screen = System.Windows.Forms.Screen.FromPoint(drawingPoint);

            return new WPFScreen(screen);
        }

        [JsonIgnoreAttribute]
        public static WPFScreen Primary
        {
            get { return new WPFScreen(Screen.PrimaryScreen); }
        }

        internal WPFScreen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        public System.Drawing.Rectangle DeviceBounds
        {
            get { return this.GetRect(this.screen.Bounds); }
        }

        public System.Drawing.Rectangle WorkingArea
        {
            get { return this.GetRect(this.screen.WorkingArea); }
        }

        private System.Drawing.Rectangle GetRect(System.Drawing.Rectangle value)
        {
            return new System.Drawing.Rectangle()
            {
                X = value.X,
                Y = value.Y,
                Width = value.Width,
                Height = value.Height
            };
        }

        public bool IsPrimary
        {
            get { return this.screen.Primary; }
        }

        public string DeviceName
        {
            get { return this.screen.DeviceName; }
        }

        public static System.Drawing.Rectangle GetPrimary()
        {
            Screen primaryScreen = Screen.AllScreens.FirstOrDefault(a => a.Primary);
            if(primaryScreen == null)
            {
                return GetMaximized();
            }
            return primaryScreen.Bounds;
        }

        public static System.Drawing.Rectangle GetMaximized()
        {
            // With no screens at all, these starting values come back unchanged in the result.
            int minX = Int32.MaxValue;
            int minY = Int32.MaxValue;
            int maxX = Int32.MinValue;
            int maxY = Int32.MinValue;

            // The first pass finds the top-left corner over all displays, which the second pass
            // needs in order to measure extents from there.
            foreach(Screen screen in Screen.AllScreens)
            {
                if(screen.Bounds.Left < minX)
                {
                    minX = screen.Bounds.Left;
                }
                if(screen.Bounds.Top < minY)
                {
                    minY = screen.Bounds.Top;
                }
            }

            foreach(Screen screen in Screen.AllScreens)
            {
                // Width and height are the farthest right and bottom edges measured from that
                // corner, so the rectangle also spans any gaps between displays.
                if ((screen.Bounds.Left + screen.Bounds.Width - minX) > maxX)
                {
                    maxX = screen.Bounds.Left + screen.Bounds.Width - minX;
                }
                if ((screen.Bounds.Top + screen.Bounds.Height - minY) > maxY)
                {
                    maxY = screen.Bounds.Top + screen.Bounds.Height - minY;
                }
            }

            // Example: a 1920x1080 screen at 0,0 and a 1280x1024 screen at -1280,0 give minX
            // -1280, minY 0, width 3200 and height 1080.
            return new System.Drawing.Rectangle(minX, minY, maxX, maxY);
        }
    }
}
