/*
 * Data-free marker attribute, used on Device, Feed and GroupResource members.
 */
using System;
using System.ServiceModel;

namespace AldeVel.Attributes
{
    public class UpdatableAttribute : Attribute
    {
        public UpdatableAttribute()
        {
        }
    }
}
