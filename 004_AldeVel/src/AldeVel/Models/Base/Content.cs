using System;
using System.ServiceModel;
using Newtonsoft.Json;

namespace AldeVel.Models.Base
{
    /// <summary>
    /// Undefined is 0 here. The MediaTypes in AldeVel.Models has no Undefined, so the same
    /// name there maps to values shifted by one.
    /// </summary>
    public enum MediaTypes
    {
        Undefined,
        Video,
        Image,
        Feed,
        Template,
        Url,
        Widget,
        Podcast,
        Calendar,
        ContentAudio
    }
    /// <summary>
    /// A stored content item. Size is a 64-bit count.
    /// </summary>
    public class Content : Resource
    {
        public Int64 Size { get; set; }
        public MediaTypes MediaType { get; set; }
        public Boolean IsDataSource { get; set; }
        public FolderTypes FolderType { get; set; }
    }
}
