/*
 * Profile that groups sites, starting with an empty Sites list.
 */
using AldeVel.Models;
using System.Collections.Generic;

namespace AldeVel.Models.Profiles
{
    public class SiteProfile : BaseProfile
    {
        public List<Site> Sites { get; set; }

        public SiteProfile()
        {
            Sites = new List<Site>();
        }
    }
}
