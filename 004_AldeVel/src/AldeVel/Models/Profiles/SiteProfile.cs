/*
 * Profile applying to a list of sites; the list starts empty.
 */
using System.Collections.Generic;

using AldeVel.Models.Settings;

namespace AldeVel.Models.Profiles
{
    public class SiteProfile : BaseProfile
    {
        public List<Site> Sites { get; set; }

        //for serilalizer
        public SiteProfile() : base() {
            Sites = new List<Site>();
        }
    }
}
