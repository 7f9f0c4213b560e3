/*
 * Entity pairing a display name with a file extension; the two-argument constructor fills both in
 * one step.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class MediaExtension : Entity
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public MediaExtension()
        {
            
        }

        /// <summary>
        /// Stores both values exactly as given, with no trimming or case change.
        /// </summary>
        public MediaExtension(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }
    }
}
