/*
 * Plain key and name pair for a language; it has no base class and so carries no Id.
 */
using System.Security.Policy;
using System.Xml.Serialization;

namespace AldeVel.Models
{
    public class Language
    {
        public string Key { get; set; }
        public string Name { get; set; }

        public Language()
        {

        }

        public Language(string key, string name)
        {
            Key = key;
            Name = name;
        }
    }
}
