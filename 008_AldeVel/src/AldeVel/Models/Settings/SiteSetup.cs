/*
 * Site setup record keyed by Id: a login name and password, a company name, a portal login and
 * password, and a flag to skip the portal.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Settings
{
    public class SiteSetup
    {
        public SiteSetup()
        {
        }

        [Key]
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyName { get; set; }
        public string PortalUser { get; set; }
        public string PortalPassword { get; set; }
        public bool SkipPortal { get; set; }
    }
}
