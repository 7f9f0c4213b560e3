/*
 * Theme resource grouping four media items (logo image, sprite sheet, background, font), a
 * settings object and a list of screen layouts. Neither constructor creates the list, so
 * ScreenLayouts is null until assigned.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class ScreenLayoutTheme : Resource
    {
        public Media LogoImage { get; set; }
        public Media SpriteSheet { get; set; }
        public Media Background { get; set; }
        public Media Font { get; set; }

        public BaseSettings Settings { get; set; }
        public List<ScreenLayout> ScreenLayouts { get; set; }

        public ScreenLayoutTheme()
        {
        }

        public ScreenLayoutTheme(int id)
        {
            Id = id;
        }
    }
}
