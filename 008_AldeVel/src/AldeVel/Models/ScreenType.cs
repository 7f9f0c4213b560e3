/*
 * Describes a screen type by name, type code and maximum layer count.
 */
using System;

namespace AldeVel.Models
{
    public class ScreenType : Base.Entity
    {
        public string Name { get; set; }

        public int MaxLayerCount { get; set; }

        public string TypeCode { get; set; }

        public ScreenType() : base() { }
    }
}
