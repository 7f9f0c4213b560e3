/*
 * Tag filter resource with and, or and not filter strings, a list of bookings and the inherited
 * Groups list. Both constructors set Groups to a new empty list.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;

namespace AldeVel.Models
{
    /// <summary>
    /// URI to contracts/test
    /// MODEL TO: SERVER
    /// </summary> 
    public class TagFilter : GroupResource
    {
        public List<Booking> Bookings { get; set; }

        public string FilterAnd { get; set; }

        public string FilterOr { get; set; }

        public string FilterNot { get; set; }

        public TagFilter()
        {
            Groups = new List<Group>();
        }

        /// <summary>
        /// Bookings is left unset here.
        /// </summary>
        public TagFilter(string and, string or, string not)
        {
            FilterAnd = and;
            FilterOr = or;
            FilterNot = not;
            Groups = new List<Group>();
        }
    }
}
