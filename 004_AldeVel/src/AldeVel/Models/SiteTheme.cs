/*
 * Resource for a site's visual theme: a logo image and a settings bag.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class SiteTheme : Resource
    {
        public Media LogoImage { get; set; }

        public BaseSettings Settings { get; set; }

        public SiteTheme()
        {

        }

        /// <summary>
        /// Sets only Id; LogoImage and Settings stay null.
        /// </summary>
        public SiteTheme(int id)
        {
            Id = id;
        }
    }
}
