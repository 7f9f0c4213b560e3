/*
 * Entity naming a screen kind with its type code and the most layers it may hold.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ScreenType : Entity
    {
        public string Name { get; set; }

        public int MaxLayerCount { get; set; }

        public string TypeCode { get; set; }

        public ScreenType()
        {

        }
    }
}
