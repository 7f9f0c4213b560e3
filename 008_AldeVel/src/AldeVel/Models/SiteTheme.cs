/*
 * Theme resource with a logo image and settings; both constructors leave these null, and one sets
 * Id.
 */
namespace AldeVel.Models
{
    public class SiteTheme : Base.Resource
    {
        public Media LogoImage { get; set; }

        public Settings.BaseSettings Settings { get; set; }

        public SiteTheme()
            :base()
        {
        }

        public SiteTheme(int id)
            :base()
        {
            this.Id = id;
        }

    }
}
