/*
 * One stored setting: name, text value, category, type tag and three flags. BaseSettings
 * serializes these objects directly as the values of its JSON dictionary.
 */
using System;

namespace AldeVel.Models.Settings
{
    public class SmartSettings
    {
        public SmartSettings()
        {
            IsForce = false;
            IsLocked = false;
            Type = "string";
        }

        /// <summary>
        /// The fifth argument is stored in IsForce. Neither constructor sets StopSync, so it starts
        /// false.
        /// </summary>
        public SmartSettings(string Name, string Value, string Category, string Type, bool isInherited, bool isLocked)
        {
            this.Name = Name;
            this.Value = Value;
            this.Category = Category;
            this.Type = Type;
            this.IsForce = isInherited;
            this.IsLocked = isLocked;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public bool IsForce { get; set; }
        public bool IsLocked { get; set; }
        public bool StopSync { get; set; }

    }
}
