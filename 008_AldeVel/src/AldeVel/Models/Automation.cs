/*
 * Resource that pairs an active flag with one Criteria and one Policy.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Automation : Resource
    {
        public bool IsActive { get; set; }
        public Criteria Criteria { get; set; }
        public Policy Policy { get; set; }
    }
}
