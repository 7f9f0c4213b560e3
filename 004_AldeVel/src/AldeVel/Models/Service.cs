/*
 * A connected service host with its plugins, roles, type, players and data sources, all created as
 * empty lists. Modules is not a stored field; it reads and writes a metadata entry through the
 * inherited accessors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Service : ConnectedDevice
    {
        public bool IsPrimary { get; set; }

        public string HostName { get; set; }

        public List<ServicePlugin> Plugins { get; set; }

        public List<ServiceRole> Roles { get; set; }

        public ServiceType Type { get; set; }

        public List<Player> Players { get; set; }

        public List<DataSource> DataSources { get; set; }

        public Service()
        {
            Plugins = new List<ServicePlugin>();
            Roles = new List<ServiceRole>();
            Players = new List<Player>();
            DataSources = new List<DataSource>();
        }

        /// <summary>
        /// Reads and writes the "modules" metadata entry and is kept out of serialization, so the
        /// value travels only inside that metadata.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public string Modules
        {
            get { return GetMetaData("modules"); }
            set { SetMetaData("modules", value); }
        }
    }
}
