/*
 * Site is a resource in a tree of sites, linked by Parent, Children and a Path, holding directory
 * and Azure links, storage figures, customer data, and the collections of users, screens, players,
 * profiles, themes, licences and folders that belong to it. The parameterless constructor creates
 * most collections empty and sets Description and LDAPName to empty strings. The id-only
 * constructor creates none of them.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class Site : Resource
    {
        [Patchable]
        public string LDAPName { get; set; }

        [Patchable]
        public string AzureTenantId { get; set; }

        [Patchable]
        public string AzureGroupId { get; set; }

        /// <summary>
        /// Kept alongside Parent; nothing here keeps this identifier matching the Parent object.
        /// </summary>
        public string ParentSiteIdentifier { get; set; }

        [Changable]
        public Site Parent { get; set; }

        public string Path { get; set; }

        public SiteTypes SiteType { get; set; }

        [Changable]
        public SiteTheme Theme { get; set; }

        public BaseSettings Settings { get; set; }

        /// <summary>
        /// UsedMediaStorage carries no marker while MediaStorageCapacity is Patchable; no relation
        /// between them is enforced here.
        /// </summary>
        public long UsedMediaStorage { get; set; }
        [Patchable]
        public long MediaStorageCapacity { get; set; }

        public List<SiteProfile> SiteProfiles { get; set; }

        public List<SiteTheme> SiteThemes { get; set; }

        public List<ScreenLayoutTheme> ScreenLayoutThemes { get; set; }

        public List<LicenseKey> Licenses { get; set; }

        public List<Service> Services { get; set; }

        public List<Trigger> Triggers { get; set; }

        public List<PlayerProfile> PlayerProfiles { get; set; }

        public List<User> Users { get; set; }

        public List<Screen> Screens { get; set; }

        public List<Layer> Layers { get; set; }

        public List<Player> Players { get; set; }

        public List<ScreenLayout> ScreenLayouts { get; set; }

        public List<UserProfile> UserProfiles { get; set; }

        public SiteProfile SiteProfile { get; set; }

        /// <summary>
        /// Children and Permissions are not created by either constructor and start null.
        /// </summary>
        public List<Site> Children { get; set; }

        public List<Permission> Permissions { get; set; }

        public List<MediaFolder> Folders { get; set; }

        [Patchable]
        public long CustomerId { get; set; }
        [Patchable]
        public bool SMSUP_OK { get; set; }

        public System.DateTime LicenseUpdate { get; set; }

        public Site()
        {
            // Services and Triggers are among the lists created here.
            Players = new List<Player>();
            ScreenLayouts = new List<ScreenLayout>();
            Users = new List<User>();
            Layers = new List<Layer>();
            Screens = new List<Screen>();
            UserProfiles = new List<UserProfile>();
            Services = new List<Service>();
            Triggers = new List<Trigger>();
            // Empty strings rather than null, so code reading Description or LDAPName from a new
            // Site can skip a null check.
            Description = "";
            LDAPName = "";
            Licenses = new List<LicenseKey>();
            PlayerProfiles = new List<PlayerProfile>();
            SiteProfiles = new List<SiteProfile>();
            SiteThemes = new List<SiteTheme>();
            ScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Folders = new List<MediaFolder>();
        }

        /// <summary>
        /// Sets only Id; every list stays null and LDAPName and Description are not defaulted,
        /// unlike the parameterless constructor.
        /// </summary>
        public Site(int Id)
        {
            this.Id = Id;
        }
    }
}
