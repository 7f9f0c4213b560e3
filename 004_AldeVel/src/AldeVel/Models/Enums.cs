using System.Linq;
using System.ServiceModel;

namespace AldeVel.Models
{
    public enum GroupTypes
    {
        Normal,
        /// <summary>
        /// This value is set explicitly to 18, so the numbers in between are unused.
        /// </summary>
        PrivateUserGroup = 18
    }

    public enum FolderTypes
    {
        Normal,
        Root,
        SiteRoot,
        Private,
        Users,
        User, // nested
        Datasource, // nested Datasource folder below /Input
        Unknown, // Unknown folder, used when retrieving a path from the database and it does not exist
        SiteTemp, // All temporary files that has been uploaded from other site (not site portal)
        UserPrivate,
        NewScreens // for new screens that has not been claimed
    }

    /// <summary>
    /// These are bit flags that can be combined, for example Read|Write = 3. The enum lacks
    /// [Flags], so ToString shows the number.
    /// </summary>
    public enum FolderPermissionTypes
    {
        None = 0,
        Read = 1,
        Write = 2,
        Modify = 4
    }

    public enum ServiceEventTypes
    {
        SiteChanged,
        UsersChanged,
        GroupChanged,
        DataSourceChanged,
        DataSourceDataChanged,
        PlayerChanged,
        BookingChanged,
        OutputChanged,
        InputChanged,
        ContentChanged,
        ContentReplaced,
        ScreenSetChanged,
        ScreenLayoutChanged,
        ScreenLayoutSetChanged,
        SettingsChanged,
        SiteSettingsChanged,
        PlayerEvent,
        LabelChanged
    }

    public enum EmailTypes
    {
        NewUser,
        ResetPassword,
        PlayerOffline,
        ConfirmEmail,
    }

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
