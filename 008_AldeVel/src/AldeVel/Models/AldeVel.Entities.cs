using System;
using System.Runtime.Serialization;

namespace AldeVel.Entities
{
    /// <summary>
    /// Order and IsRequired fix how the two members are serialized. Deserialization fails if either
    /// member is missing.
    /// </summary>
    [DataContract]
    public class MediaItemStatisticInfoDTO
    {

        /// <summary>
        /// Gets or sets the MediaItem ID
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public int MediaItemID { get; set; }

        /// <summary>
        /// Gets or sets the Media Items Download Count
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public int MediaItemCount { get; set; }

        public MediaItemStatisticInfoDTO()
        {
        }

        /// <summary>
        /// The values are stored as given. There is no check for negative IDs or counts.
        /// </summary>
        public MediaItemStatisticInfoDTO(int mediaItemID, int mediaItemcount)
        {
            MediaItemID = mediaItemID;
            MediaItemCount = mediaItemcount;
        }
    }
}

namespace AldeVel.Entities.Types
{
    /// <summary>
    /// These fields are static and not readonly, so any code can reassign a tag for the whole
    /// process.
    /// </summary>
    public class SysTags
    {
        public SysTags()
        {
        }

        public static string SysTag_TempMedia = "SYS_TEMP_MEDIA";
        public static string SysTag_ChannelFolder = "SYS_CHANNEL_FOLDER";
        public static string SysTag_ReadOnly = "SYS_READ_ONLY";
        public static string SysTag_TickerText = "SYS_TICKER_TEXT";
        public static string SysTag_Private = "SYS_PRIVATE";
    }
}

namespace AldeVel.Interfaces.Exceptions
{
    public class NotLoggedInException : Exception
    {

        public NotLoggedInException() { }
    }
}
