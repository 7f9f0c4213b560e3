/*
 * Entity holding a file name, the file content as a string and a working folder, each with
 * lower-case names.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class WidgetFileData : Entity
    {
        public string fileName { get; set; }

        public string fileContent { get; set; }

        public string workingFolder { get; set; }

        public WidgetFileData()
        {
                
        }
    }
}
