/*
 * User is a group resource holding login credentials, contact details with confirmation flags,
 * profile and active site, private group and folder, lock state, settings, language, and external
 * logins. Email, DisableLogin, LockReason and ADSID are marked Patchable and UserProfile
 * Changable; all other members carry no such marker.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Profiles;

using Changable = AldeVel.Attributes.ChangableAttribute;
using Patchable = AldeVel.Attributes.PatchableAttribute;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class User : GroupResource
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public UserTypes UserType { get; set; }

        [Patchable]
        public string Email { get; set; }

        public bool EmailConfirmed { get; set; }

        public string PhoneNumber { get; set; }

        public bool PhoneNumberConfirmed { get; set; }

        public bool TwoFactorEnabled { get; set; }

        public string WebBrowser { get; set; }

        public DateTimeOffset LastLogin { get; set; }

        /// <summary>
        /// Stored separately from Password; this class does not derive one from the other.
        /// </summary>
        public string EncryptedPassword { get; set; }

        [Changable]
        public UserProfile UserProfile { get; set; }

        public Site ActiveSite { get; set; }

        public bool ChangePasswordOnFirstLogon { get; set; }

        public DateTimeOffset LastChangedPassword { get; set; }

        public Group PrivateGroup { get; set; }

        public MediaFolder PrivateFolder { get; set; }

        /// <summary>
        /// DisableLogin and LockReason are independent fields; nothing here requires a reason when
        /// login is disabled.
        /// </summary>
        [Patchable]
        public bool DisableLogin { get; set; }

        [Patchable]
        public string LockReason { get; set; }

        public BaseSettings Settings { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// A separate string that is not kept in step with UserProfile.
        /// </summary>
        public string UserProfileName { get; set; }

        [Patchable]
        public string ADSID { get; set; }

        /// <summary>
        /// Neither constructor creates this list, so it starts null.
        /// </summary>
        public List<ExternalLogin> ExternalLogins { get; set; }

        public User()
        {

        }

        public User(int id)
        {
            Id = id;
        }

    }
}
