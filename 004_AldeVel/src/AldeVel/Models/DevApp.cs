/*
 * Holds a client application's active flag, client id, secret and URI, plus lists of redirect
 * URIs, post-logout redirect URIs and scope restrictions.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;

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

        /// <summary>
        /// All three lists start empty rather than null, so entries can be added without a null
        /// check.
        /// </summary>
        public DevApp()
        {
            RedirectUris = new List<string>();
            PostLogoutRedirectUris = new List<string>();
            ScopeRestrictions = new List<string>();
        }
    }
}
