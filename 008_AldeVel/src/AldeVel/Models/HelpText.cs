/*
 * Entity for one help text: a key, the text, a language, a default-visibility flag, an owning site
 * identifier and a modified flag. It derives from Entity, not Resource.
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
						
		public HelpText() { }
		 
		public HelpText(int id)
		{
			Id = id;
		}
    }
}
