/*
 * Data-free marker attribute, applicable to any target by default.
 */
using System;
using System.ServiceModel;

namespace AldeVel.Attributes
{
    public class SearchAttribute : Attribute
    {
        public SearchAttribute()
        {
        }
    }
}
