/*
 * Stores an email template tied to an EmailTypes value and a language string, with a subject, the
 * template data text and an active flag.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;
using System;

namespace AldeVel.Models
{
    public class EmailTemplate : Resource
    {	

		
		public bool IsActive { get; set; }
		public string Subject { get; set; }
		public string Language { get; set; }
		public EmailTypes Type { get; set; }
		public string TemplateData { get; set; }
		
        public EmailTemplate() { }

        public EmailTemplate(int id)
        {
            this.Id = id;
        }
	}
}
