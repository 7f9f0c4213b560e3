/*
 * User profile carrying directory and Azure group links, member users, a user type and
 * permissions. The using aliases bring the attribute classes into scope by their short names.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using Updatable = AldeVel.Attributes.UpdatableAttribute;
using Changable = AldeVel.Attributes.ChangableAttribute;
using Patchable = AldeVel.Attributes.PatchableAttribute;

namespace AldeVel.Models.Profiles
{
    public class UserProfile : BaseProfile
    {
        [Patchable]
        public string LDAPName { get; set; }

        [Patchable]
        public string AzureGroupId { get; set; }

        [Updatable]
        public List<User> Users { get; set; }

        [Patchable]
        public UserTypes UserType { get; set; }

        public List<Permission> Permissions { get; set; }

        //Don't remove - Needs for Deserializer
        public UserProfile() : base() {
            // Normal is the starting user type; a deserializer that sets UserType afterwards
            // replaces it.
            UserType = UserTypes.Normal;
            Users = new List<User>();
            Permissions = new List<Permission>();
        }
    }
}
