/*
 * Holds a help text entry identified by Key and Language, with its text, a default-visibility
 * flag, a modified flag and an owner site identifier.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class HelpText : Entity
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public string Language { get; set; }
        public bool IsDefaultVisible { get; set; }
        public string OwnerSiteIdentifier { get; set; }
        public bool IsModified { get; set; }        

        public HelpText()
        {

        }

        public HelpText(int id)
        {
            Id = id;
        }

        
    }
}
