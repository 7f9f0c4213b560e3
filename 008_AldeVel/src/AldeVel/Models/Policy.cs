/*
 * Resource holding a policy script and its settings, both as plain strings.
 */
using System.ComponentModel.DataAnnotations;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Policy : Resource
    {
        
        public string PolicyScript { get; set; }
        public string PolicySettings { get; set; }
    }
}
