/*
 * Language entry keyed by its string Key instead of an integer Id, since it does not derive from
 * Entity.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models
{
    public class Language
    {
        [Key]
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
