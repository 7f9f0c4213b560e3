/*
 * Resource recording one service version string, its active flag and the media that holds it.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ServiceVersion : Resource
    {
        public bool IsActive { get; set; }

        public ServiceVersion()
        {

        }

        public string Version { get; set; }

        public Media Media { get; set; }
    }
}
