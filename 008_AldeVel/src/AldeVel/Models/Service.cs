/*
 * A service is a connected device with a primary flag, a host name, a type, and lists of plugins,
 * roles, players and data sources. The constructor starts all four lists empty. Modules is stored
 * in the device metadata and is not a field of its own.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;
using Newtonsoft.Json;
using System.Runtime.Serialization;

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
            Plugins = new List<ServicePlugin> ();
            Roles = new List<ServiceRole> ();
            Players = new List<Player> ();
            DataSources = new List<DataSource>();
        }

        /// <summary>
        /// Reads and writes the "modules" metadata entry through the inherited accessors. It is
        /// left out of JSON and data-contract output.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string Modules
        {
          get { return GetMetaData("modules"); }
          set { SetMetaData("modules", value); }
        }
    }
}
