/*
 * Resource subtype that adds a size as a long, a media type, a data-source flag and a folder type.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
    public class Content : Resource
    {
        public long Size { get; set; }
        public MediaTypes MediaType { get; set; }
        public bool IsDataSource { get; set; }
        public FolderTypes FolderType { get; set; }
    }
}
