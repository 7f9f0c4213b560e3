/*
 * Resource that also carries its list of groups, marked Updatable.
 */
using AldeVel.Attributes;
using System.Collections.Generic;
using System.ServiceModel;

namespace AldeVel.Models.Base
{
    public abstract class GroupResource : Resource
    {
        [Updatable]
        public List<Group> Groups { get; set; }
    }
}
