/*
 * Entity with lower-case name, size and type properties.
 */
using AldeVel.Models.Base;

using Newtonsoft.Json;

namespace AldeVel.Models
{
    public class WidgetFile : Entity
    {
        public string name { get; set; }

        public long size { get; set; }

        public string type { get; set; }

        public WidgetFile()
        {

        }
    }
}
