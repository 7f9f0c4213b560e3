/*
 * Pairs a sequence of file names with a submitter name string.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Common
{
    public class FileResult
    {
        public IEnumerable<string> FileNames { get; set; }
        public string Submitter { get; set; }
    }
}
