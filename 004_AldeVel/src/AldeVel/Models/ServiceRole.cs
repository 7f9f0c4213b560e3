/*
 * Resource for a role a service performs, with an active flag, a role type and settings.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class ServiceRole : Resource
    {
        public bool IsActive { get; set; }

        public ServerRoleType RoleType { get; set; }

        public BaseSettings Settings { get; set; }

        public ServiceRole()
        {

        }

        /// <summary>
        /// Assigns the given values directly; no defaults are filled in.
        /// </summary>
        public ServiceRole(int id, string name, bool isActive, ServerRoleType roleType, BaseSettings settings)
        {
            Id = id;
            Name = name;
            IsActive = isActive;
            RoleType = roleType;
            Settings = settings;
        }

    }
}
