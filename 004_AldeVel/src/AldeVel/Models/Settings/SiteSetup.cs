/*
 * Site creation input: account credentials, company name, portal credentials and a SkipPortal
 * flag.
 */
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class SiteSetup
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyName { get; set; }
        public string PortalUser { get; set; }
        public string PortalPassword { get; set; }
        public bool SkipPortal { get; set; }
    }
}
