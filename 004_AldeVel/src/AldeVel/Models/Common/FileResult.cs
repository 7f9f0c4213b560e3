/*
 * Names of files paired with a submitter string; no logic.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace AldeVel.Models.Common
{
    public class FileResult
    {
        public IEnumerable<String> FileNames { get; set; }

        public String Submitter { get; set; }
    }
}
