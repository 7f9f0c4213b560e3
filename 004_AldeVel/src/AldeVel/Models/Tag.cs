/*
 * Tag is a resource that adds no members of its own.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Tag : Resource
    {
        public Tag()
        {
            
        }
    }
}
