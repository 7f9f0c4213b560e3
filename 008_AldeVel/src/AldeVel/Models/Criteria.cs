/*
 * Resource holding a target resource type, a criteria script and its settings as strings.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Criteria : Resource
    {
        public ResourceTypes ItemType { get; set; }

        public string CriteriaScript { get; set; }
        
        public string CriteriaSettings { get; set; }

    }
}
