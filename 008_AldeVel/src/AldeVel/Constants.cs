/*
 * Holds fixed values shared across the server: service, config and version strings, date bounds,
 * booking tag names, a tag delimiter and two thumbnail sizes. The private constructor stops
 * instances from being made, so every member is read through the type name.
 */
using System;

namespace AldeVel
{
    public class Constants
    {
        public const string ServerServiceName = "Valvavel Server 10";
        public const string ServerName = "Valvavel Server 10";
        public const string ConfigName = "ValvavelServer";
        public const string ServerVersion = "10.4.33.*";
        public const string ServerFileVersion = "10.4.33";
        public const string DatabaseVersion = "10.85";
        /// <summary>
        /// These two are static readonly rather than const because C# does not allow DateTime
        /// constants.
        /// </summary>
        public static readonly DateTime MinDateTime = new DateTime(1997, 2, 12);
        public static readonly DateTime MaxDateTime = new DateTime(2050, 1, 1);
        public const string VideoInputTag = "[VIDEO_INPUT]";

        public const string QuickPublishPrimaryBookingInstanceTag = "QuickPublishPrimaryBookingInstance";
        public const string QuickPublishRssBookingInstanceTag = "QuickPublishRssBookingInstance";
        public const string LayoutBookingTag = "LayoutBooking";
        public const string NoHistoryBookingTag = "NoHistory";
        public const string TagDelimiter = ",";

        public const int ThumbnailWidth = 640;
        public const int ThumbnailHeight = 360;

        public const int SmallThumbnailWidth = 300;
        public const int SmallThumbnailHeight = 300;

        /// <summary>
        /// Private and empty, so no code outside this class can create an instance.
        /// </summary>
        private Constants()
        {
        }
    }
}
