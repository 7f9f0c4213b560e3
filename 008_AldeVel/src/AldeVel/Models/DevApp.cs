/*
 * Resource for a client application with an active flag, client id, secret and URI, plus lists of
 * redirect URIs, post-logout redirect URIs and scope restrictions. The constructor starts all
 * three lists empty so entries can be added directly.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class DevApp : Resource
    {
        public bool IsActive { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string ClientUri { get; set; }
        public List<string> RedirectUris { get; set; }
        public List<string> PostLogoutRedirectUris { get; set; }
        public List<string> ScopeRestrictions { get; set; }

        public DevApp()
        {
            RedirectUris = new List<string>();
            PostLogoutRedirectUris = new List<string>();
            ScopeRestrictions = new List<string>();
        }
    }
}
