using System.ServiceModel;

namespace AldeVel.Models
{
    public enum BookingStatus
    {
        Published, // Player will run this media
        Inactive, // Booking is inactive, as expire or inactivated manually
        Draft, // Booking has been saved, but may not contain all information for publishing
        WaitingForApproval, // Booking is waiting for approval
        InMediaLibrary,
        InTrash,
        Unknown,
        Template,
        Disapproved,
        InPreview
    }

    /// <summary>
    /// InternalBlackScreen is set apart at 10, above Urgent at 4.
    /// </summary>
    public enum BookingPriority
    {
        Undefined,
        Low,
        Normal,
        High,
        Urgent,
        InternalBlackScreen = 10,
    }

    public enum InputDataTypes { MediaLibraryFolder, Rss, Output, Internal }
    /// <summary>
    /// The numbers are fixed by position, so reordering them breaks the stored values.
    /// </summary>
    public enum FeedEntryStatus
    {
        // Values and order must match the Generic.Status table

        Published, // Item is ready for use and is live (Default start value)
        Inactive, // Item is not used at this time
        Waiting, // Awaiting use
        Expired, // Item has expired and needs to be removed
        Unknown, // Default value
        Preview
    }

}
