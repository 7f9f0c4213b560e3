/*
 * Marker attribute whose only data is an optional MappedName, null unless set.
 */
using System;
using System.ServiceModel;

namespace AldeVel.Attributes
{
    public class PatchableAttribute : Attribute
    {
        public string MappedName;
        public PatchableAttribute()
        {
        }
    }
}
