/*
 * Entity that ties a User, via UserId, to an outside login provider, keeping the provider key,
 * issued access and refresh tokens, and identity details as settable strings.
 */
using AldeVel.Models.Base;

using Newtonsoft.Json;

namespace AldeVel.Models
{
    public class ExternalLogin : Entity
    {
        public ExternalLogin()
        {
        }

        /// <summary>
        /// Navigation back to the owning user; it is kept apart from UserId and nothing here keeps
        /// the two in step.
        /// </summary>
        public User User { get; set; }

        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string UserId { get; set; }
        public string PreferredUsername { get; set; }
        public string Name { get; set; }
        public string TenantId { get; set; }
    }
}
