/*
 * Email template resource: an active flag, a language, an email type and the template text, built
 * empty or with just an id.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class EmailTemplate : Resource
    {
        public bool IsActive { get; set; }

        public string Language { get; set; }

        public EmailTypes Type { get; set; }

        public string TemplateData { get; set; }

        public EmailTemplate()
        {
        }

        public EmailTemplate(int id)
        {
            Id = id;
        }
    }
}
