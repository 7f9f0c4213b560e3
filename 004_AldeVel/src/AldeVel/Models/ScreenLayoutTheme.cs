/*
 * Groups the media a layout theme uses (logo, sprite sheet, background and font) with settings and
 * the layouts that use it; no list is created, so ScreenLayouts starts null.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class ScreenLayoutTheme : Resource {
	    public Media LogoImage { get; set; }
	    public Media SpriteSheet { get; set; }
	    public Media Background { get; set; }
	    public Media Font { get; set; }
		public BaseSettings Settings { get; set; }
        public List<ScreenLayout> ScreenLayouts { get; set; }
        
        public ScreenLayoutTheme() { }

        public ScreenLayoutTheme(int id) {
            Id = id;
        }
    }
}
