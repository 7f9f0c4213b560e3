/*
 * A bundle describing the signed-in user's environment: user, active site and theme, reachable
 * sites, permissions, settings, help texts, server details and subscribed feeds.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class UserEnvironment : Entity
    {
        public UserEnvironment()
        {
            
        }

        public User User { get; set; }

        public SiteTheme SiteTheme { get; set; }

        public Site ActiveSite { get; set; }

        public List<Site> Sites { get; set; }

        public List<Permission> Permissions { get; set; }

        public Settings.BaseSettings Settings { get; set; }

        public bool RunSetup { get; set; }
        public List<HelpText> HelpTexts { get; set; }
        public string ServerName { get; set; }

        public string ServerVersion { get; set; }

        public bool AdIsActive { get; set; }

        /// <summary>
        /// Explicitly false, the same as the bool default, so new instances report a non-cloud
        /// service.
        /// </summary>
        public bool IsCloudService { get; set; } = false;

        public List<Feeds.Feed> SubscribedFeeds { get; set; }
    }
}
