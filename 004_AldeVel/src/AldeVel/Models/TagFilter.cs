/*
 * TagFilter is a group resource holding three filter strings for and, or and not matching, plus
 * bookings. Both constructors create an empty Groups list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class TagFilter : GroupResource
    {
        public TagFilter()
        {
            Groups = new List<Group>();
        }

        /// <summary>
        /// Stores the three filter strings as given with no parsing or checks.
        /// </summary>
        public TagFilter(string and, string or, string not)
        {
            FilterAnd = and;
            FilterOr = or;
            FilterNot = not;
            Groups = new List<Group>();
        }

        /// <summary>
        /// Neither constructor creates this list, so it starts null.
        /// </summary>
        public List<Booking> Bookings { get; set; }

        public string FilterAnd { get; set; }
        public string FilterOr { get; set; }
        public string FilterNot { get; set; }

    }
}
