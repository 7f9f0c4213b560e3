/*
 * Abstract resource base that adds a list of groups marked Updatable.
 */
using System.Collections.Generic;
using AldeVel.Attributes;

namespace AldeVel.Models.Base
{
    public abstract class GroupResource : Resource
    {
        [Updatable]
        public List<Group> Groups { get; set; }
    }
}
