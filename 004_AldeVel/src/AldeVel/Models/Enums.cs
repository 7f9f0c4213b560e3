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

    /// <summary>
    /// Video is 0 here, while in Base.MediaTypes Video is 1, so casts between the two enums are off
    /// by one.
    /// </summary>
    public enum MediaTypes
    {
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
}
