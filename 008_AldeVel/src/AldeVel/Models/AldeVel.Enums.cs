/*
 * Defines the integer codes the models share for permissions, playback modes, player kinds, server
 * roles and task states, service and site kinds, token lifetime and reuse, trigger actions and
 * user kinds. Every member is given its number explicitly, so the number alone is the value and
 * the order of the lines carries no meaning. None of these enums is marked [Flags], so each value
 * names a single case and is not built to be combined bitwise. A field of any of these types that
 * is never set holds 0, which has a name in every enum here except the two that start at 1.
 */
namespace AldeVel.Models
{
    // Do not change (or move around) this enum.

    public enum PermissionTypes
    {
        /// <summary>
        /// PermissionTypes holds one code per permission, from 0 to 331. Members are grouped by
        /// name prefix, but neighbouring lines can carry distant numbers, so a group's codes do not
        /// form one contiguous range. The enum ties no child code to a parent; any link such as
        /// Booking_Mine under Booking rests only on the names. An unset value reads as
        /// PermissionRoot.
        /// </summary>
        PermissionRoot = 0,
        CalendarPage = 1,
        Booking = 2,
        Booking_Mine = 3,
        Booking_Others = 4,
        Booking_CreateEditDelete = 5,
        Booking_EditDelete_Others = 6,
        Booking_Read = 7,
        Booking_Read_Others = 8,
        Booking_Media = 9,
        Booking_AddLocalFiles = 10,
        Booking_AddUrl = 11,
        Booking_AddRss = 12,
        Booking_AddFromMediaLibrary = 13,
        Booking_Priority = 14,
        /// <summary>
        /// Low, Normal and High are 15 to 17, but Booking_Priority_Urgent is 99, so a check that
        /// treats the booking priorities as the range 15 to 17 leaves Urgent out.
        /// </summary>
        Booking_Priority_Low = 15,
        Booking_Priority_Normal = 16,
        Booking_Priority_High = 17,
        Booking_Description = 18,
        StatusPage = 19,
        StatusPage_NotUsed = 20,      // <--  Do not use
        AdminPage = 21,
        AdminPage_PlayersTab = 22,
        AdminPage_ScreensTab = 23,
        AdminPage_FoldersTab = 24,
        AdminPage_ScreenLayoutsTab = 25,
        AdminPage_LayersTab = 26,
        AdminPage_GroupsTab = 27,
        AdminPage_UsersTab = 28,
        AdminPage_MediaServersTab = 29,
        AdminPage_LicensesTab = 30,
        AboutPage = 31,
        UserAccountPage = 32,
        UserAccount_ChangePassword = 33,
        Booking_Log = 34,
        ShowSupportInfo = 35,
        ShowSalesInfo = 36,
        MediaLibraryPage = 37,
        MediaLibrary_AddLocalFiles = 38,
        MediaLibrary_AddUrl = 39,
        MediaLibrary_AddRss = 40,
        AdminPage_SynchronizersTab = 41,
        QuickPublish_Page = 42,
        QuickPublish_Booking = 43,
        QuickPublish_Booking_Media = 44,
        QuickPublish_Booking_AddLocalFiles = 45,
        QuickPublish_Booking_AddUrl = 46,
        QuickPublish_Booking_AddRss = 47,
        QuickPublish_Booking_AddFromMediaLibrary = 48,
        QuickPublish_Booking_QuickPublish = 49,
        QuickPublish_Booking_Settings = 50,
        QuickPublish_Booking_Time = 51,
        QuickPublish_Booking_Priority = 52,
        QuickPublish_Booking_Priority_Low = 53,
        QuickPublish_Booking_Priority_Normal = 54,
        QuickPublish_Booking_Priority_High = 55,
        QuickPublish_Booking_Name = 56,
        QuickPublish_Booking_Recurrence = 57,
        AdminPage_SettingsTab = 58,
        MediaLibrary_ShowPrivateFolderInMediaLibrary = 59,
        MediaLibrary_ShowSharedFolderInMediaLibrary = 60,
        AdminPage_SitesTab = 61,
        Booking_AddVideoStream = 62,
        Booking_AddTemplate = 63,
        Booking_Frequences = 64,
        Booking_Frequences_AddNewFrequences = 65,
        Booking_ChooseScreen = 66,
        Booking_ChooseScreen_SimpleView = 67,
        Booking_ChooseScreen_DetailView = 68,
        Booking_ChooseScreen_TreeView = 69,
        Booking_ChooseScreen_LayerView = 70,
        Booking_Status = 71,
        /// <summary>
        /// The booking status codes here run from 72 to 75; Booking_Status_Disapproved is 101,
        /// further down, so the statuses do not form one range either.
        /// </summary>
        Booking_Status_Inactive = 72,
        Booking_Status_Published = 73,
        Booking_Status_WaitingForApproval = 74,
        Booking_Status_Template = 75,
        Booking_Tags = 76,
        Booking_Revisions = 77,

        /// <summary>
        /// The four Calendar_ChooseScreen views, 80 to 83, share their suffixes with the
        /// Booking_ChooseScreen views 67 to 70 but are separate codes; the enum relates the two
        /// sets only through their names.
        /// </summary>
        Calendar_AddBooking = 78,
        Calendar_ChooseScreen = 79,
        Calendar_ChooseScreen_SimpleView = 80,
        Calendar_ChooseScreen_DetailView = 81,
        Calendar_ChooseScreen_TreeView = 82,
        Calendar_ChooseScreen_LayerView = 83,

        AdminPage_PlayersTab_UpgradePlayer = 84,
        AdminPage_PlayersTab_RegisterPlayer = 85,
        AdminPage_PlayersTab_WebPlayers = 86,
        AdminPage_PlayersTab_StatisticWidgets = 87,
        AdminPage_PlayersTab_ManagePlayerVersions = 88,
        AdminPage_PlayersTab_AdvancedPlayerSettings = 89,

        AdminPage_ContentTab = 90,
        AdminPage_ContentTab_Bookings = 91,
        AdminPage_ContentTab_Media = 92,
        AdminPage_ContentTab_Triggers = 93,
        AdminPage_ContentTab_TriggerViews = 94,

        AdminPage_DataSourcesTab = 95,
        AdminPage_AdvancedTab = 96,
        AdminPage_AdvancedTab_Status = 97,
        AdminPage_AdvancedTab_Settings = 98,

        Booking_Priority_Urgent = 99,
        HelpPage = 100,
        /// <summary>
        /// Disapproved belongs by name with the Booking_Status codes 72 to 75 but is numbered well
        /// apart from them.
        /// </summary>
        Booking_Status_Disapproved = 101,
        AdminPage_LicensesTab_Status = 102,
        AdminPage_LicensesTab_AddLicense = 103,
        AdminPage_LicensesTab_LicenseKeys = 104,
        MediaLibrary_CreateHtmlWidget = 105,
        MediaLibrary_AddVideoStream = 106,

        Resource_mediafolder_Create = 107,
        AdminPage_ContentTab_Channels = 108,
        CustomPage = 109,
        ChannelCalendarPage = 110,
        Booking_AddText = 111,

        /// <summary>
        /// These status page actions, 112 to 114, come long after StatusPage itself at 19.
        /// </summary>
        StatusPage_Restart_Player = 112,
        StatusPage_View_Players = 113,
        StatusPage_Refresh = 114,

        MediaLibrary_ImportFolder = 115,

        ChannelCalendar_AddBooking = 116,
        Dashboard = 117,
        Dashboard_Create = 118,
        Dashboard_Change = 119,

        Resource_media_Edit = 120,
        Resource_media_Edit_EditTemplateContent = 121,
        Resource_media_Edit_EditTemplateFeeds = 122,
        Resource_media_Edit_EditTemplateSourceCode = 123,
        Resource_media_Edit_DownloadFile = 124,
        Resource_media_Delete = 125,
        MediaLibrary_CreateChannel = 126,

        Dashboard_AddPlayer = 127,

        AdminPage_SitesView = 128,
        AdminPage_SitesEdit = 129,
        AdminPage_SitesLicenses = 130,
        Resource_media_View = 131,

        AdminPage_SitesTheme = 132,
        AdminPage_SiteProfile = 133,
        AdminPage_SiteAutomation = 134,
        AdminPage_SiteCriteria = 135,
        AdminPage_SitePolicy = 136,
        Booking_FullScreen = 137,

        Booking_Effect = 138,
        Booking_Effect_Selection = 139,
        Booking_Effect_Settings = 140,

        Apps = 141,
        App_QuickMessage = 142,
        EditHelp = 143,
        Screen_Restart = 144,
        AdminPage_UserProfilesTab = 145,
        AdminPage_PlayerProfileTab = 146,
        AdminPage_TriggersTab = 147,
        AdminPage_FeedsTab = 148,
        AdminPage_EmailTemplates = 149,
        PublishPage = 150,
        PublishPage_FeedsTab = 151,

        Resource_feed_CreateEntry = 152,
        Resource_feed_ViewDetail = 153,
        Resource_feed_Edit = 154,
        Resource_feed_Create = 155,
        /// <summary>
        /// Delete is 229, although the feed codes listed around it are 152 to 155 and
        /// Resource_feed_View is 266; the feed permissions sit in three places in the numbering.
        /// </summary>
        Resource_feed_Delete = 229,

        /// <summary>
        /// Screen codes are spread out: 156 to 162 here, with AdminPage_ScreensTab_ScreenPublish at
        /// 159 among them, the view modes 230 to 232, Resource_screen_Delete at 246 and
        /// Resource_screen_Export at 331.
        /// </summary>
        Resource_screen_View = 156,
        Resources_screen_Restart = 157,
        Resources_screen_Screenshot = 158,
        AdminPage_ScreensTab_ScreenPublish = 159,
        Resources_screen_Register = 160,

        Resource_screen_ViewDetail = 161,
        Resource_screen_Edit = 162,
        /// <summary>
        /// Player codes also sit in several places: View and Delete here, ViewDetail and Edit under
        /// the Player heading, Screenshot and Restart at 226 and 227, and Debug and LiveView at 315
        /// and 316.
        /// </summary>
        Resource_player_View = 163,
        Resource_player_Delete = 164,

        // Player

        Resource_player_ViewDetail = 165,
        Resource_player_Edit = 166,

        // User

        Resource_user_View = 167,
        Resource_user_Delete = 168,

        Resource_user_ViewDetail = 169,
        Resource_user_Create = 170,
        Resource_user_Edit = 171,
        /// <summary>
        /// AssumeUser is 228, outside the range 167 to 171 of the user codes it is listed with.
        /// </summary>
        Resource_user_AssumeUser = 228,

        Resource_userprofile_View = 172,
        Resource_userprofile_Delete = 173,

        Resource_userprofile_ViewDetail = 174,
        Resource_userprofile_Create = 175,
        Resource_userprofile_Edit = 176,

        Resource_group_View = 177,
        Resource_group_Delete = 178,

        Resource_group_ViewDetail = 179,
        Resource_group_Create = 180,
        Resource_group_Edit = 181,

        Resource_screenlayout_View = 182,
        Resource_screenlayout_Delete = 183,

        Resource_screenlayout_ViewDetail = 184,
        Resource_screenlayout_Edit = 185,
        Resource_screenlayout_Create = 186,
        Resource_screenlayout_AddMediaFromMediaLibrary = 187,
        Resource_screenlayout_AddRemoveLayers = 188,

        /// <summary>
        /// The bare Resource_screenlayouttheme, 189, is a code of its own, distinct from the View,
        /// Delete, ViewDetail, Edit and Create codes 190 to 194 after it; nothing in the enum makes
        /// it their sum or parent.
        /// </summary>
        Resource_screenlayouttheme = 189,
        Resource_screenlayouttheme_View = 190,
        Resource_screenlayouttheme_Delete = 191,

        Resource_screenlayouttheme_ViewDetail = 192,
        Resource_screenlayouttheme_Edit = 193,
        Resource_screenlayouttheme_Create = 194,

        Resource_trigger_View = 195,
        Resource_trigger_Delete = 196,

        Resource_trigger_ViewDetail = 197,
        Resource_trigger_Edit = 198,
        Resource_trigger_Create = 199,

        Resource_layer_View = 200,
        Resource_layer_Delete = 201,

        Resource_layer_ViewDetail = 202,
        Resource_layer_Edit = 203,
        Resource_layer_Create = 204,

        Resource_sitetheme_View = 205,
        Resource_sitetheme_Delete = 206,

        Resource_sitetheme_ViewDetail = 207,
        Resource_sitetheme_Edit = 208,
        Resource_sitetheme_Create = 209,

        Resource_siteprofile_View = 210,
        Resource_siteprofile_Delete = 211,

        Resource_siteprofile_ViewDetail = 212,
        Resource_siteprofile_Edit = 213,
        Resource_siteprofile_Create = 214,

        Resource_service_View = 215,
        Resource_service_Delete = 216,
        Resource_service_Restart = 217,

        Resource_service_ViewDetail = 218,
        Resource_service_Edit = 219,
        Resource_service_Create = 220,

        Resource_datasource_View = 221,
        Resource_datasource_Delete = 222,

        Resource_datasource_ViewDetail = 223,
        Resource_datasource_Edit = 224,
        Resource_datasource_Create = 225,

        /// <summary>
        /// These player codes, 226 and 227, are followed in the numbering by 228 and 229, which are
        /// listed with the user and feed codes above.
        /// </summary>
        Resources_player_Screenshot = 226,
        Resources_player_Restart = 227,

        /// <summary>
        /// The three screen view codes start at 230 because 228 and 229 are already taken above.
        /// </summary>
        Resources_screen_GridView = 230,
        Resources_screen_ListView = 231,
        Resources_screen_CalendarView = 232,

        /// <summary>
        /// Export codes for six resources sit together as 233 and 235 to 239, with
        /// Booking_AddNewBooking at 234 between them; the exports for email templates, layers,
        /// channels and screens come later at 282, 287, 293 and 331.
        /// </summary>
        Resource_userprofile_Export = 233,
        Booking_AddNewBooking = 234,
        Resource_sitetheme_Export = 235,
        Resource_screenlayout_Export = 236,
        Resource_screenlayouttheme_Export = 237,
        Resource_playerprofile_Export = 238,
        Resource_siteprofile_Export = 239,

        /// <summary>
        /// The playerprofile codes View to Delete, 240 to 244, come after their Export code 238
        /// rather than before it.
        /// </summary>
        Resource_playerprofile_View = 240,
        Resource_playerprofile_ViewDetail = 241,
        Resource_playerprofile_Create = 242,
        Resource_playerprofile_Edit = 243,
        Resource_playerprofile_Delete = 244,
        Resource_datasource_SyncNow = 245,

        Resource_screen_Delete = 246,

        DevelopmentPage = 247,
        DevelopmentPage_Widget = 248,
        DevelopmentPage_Api = 249,
        DevelopmentPage_Apps = 250,
        PublishPage_PublisherTab = 251,

        Resource_site_View = 252,
        Resource_site_Delete = 253,
        Resource_site_ViewDetail = 254,
        Resource_site_Create = 255,
        Resource_site_Edit = 256,

        Resource_servicerole_View = 257,
        Resource_servicerole_Delete = 258,
        Resource_servicerole_ViewDetail = 259,
        Resource_servicerole_Edit = 260,

        Resource_emailtemplate_View = 261,
        Resource_emailtemplate_Delete = 262,
        Resource_emailtemplate_ViewDetail = 263,
        Resource_emailtemplate_Edit = 264,
        Resource_emailtemplate_Create = 265,

        Resource_feed_View = 266,

        Resource_mediafolder_Edit = 267,
        Resource_mediafolder_ViewDetail = 268,
        Resource_mediafolder_View = 269,
        Resource_mediafolder_Delete = 270,

        Resource_playerversion_View = 271,
        Resource_playerversion_Delete = 272,
        Resource_playerversion_ViewDetail = 273,
        Resource_playerversion_Edit = 274,

        AdminPage_ServiceVersions = 275,
        Resource_serviceversion_View = 276,
        Resource_serviceversion_Delete = 277,
        Resource_serviceversion_ViewDetail = 278,
        Resource_serviceversion_Edit = 279,

        Resource_Service_Upgrade = 280,
        Resource_Player_Package_Upgrade = 281,
        Resource_emailtemplate_Export = 282,

        Resource_screenfolder_Edit = 283,
        Resource_screenfolder_Create = 284,
        Resource_screenfolder_View = 285,
        Resource_screenfolder_Delete = 286,

        Resource_layer_Export = 287,
        
        Resource_channel_View = 288,
        Resource_channel_Delete = 289,

        Resource_channel_ViewDetail = 290,
        Resource_channel_Edit = 291,
        Resource_channel_Create = 292,
        Resource_channel_Export = 293,

        /// <summary>
        /// Resource_work, 294, is like Resource_screenlayouttheme and Resource_advanced: a code
        /// with no action suffix that stands apart from the suffixed codes that follow it.
        /// </summary>
        Resource_work = 294,
        Resource_work_View = 295,
        Resource_work_Delete = 296,

        Resource_work_ViewDetail = 297,
        Resource_work_Edit = 298,

        Resource_advanced = 299,
        Resource_advanced_debug = 300,

        Resource_webplayer_View = 301,
        Resource_webplayer_Delete = 302,

        Resource_webplayer_ViewDetail = 303,
        Resource_webplayer_Create = 304,
        Resource_webplayer_Edit = 305,

        /// <summary>
        /// EditFrequences, 306, goes by name with Booking_Frequences and
        /// Booking_Frequences_AddNewFrequences, which are 64 and 65.
        /// </summary>
        Booking_Frequences_EditFrequences = 306,

        Resource_serviceplugin_Create = 307,
        Resource_serviceplugin_Edit = 308,
        Resource_serviceplugin_Delete = 309,

        Resource_devapp_View = 310,
        Resource_devapp_Delete = 311,

        Resource_devapp_ViewDetail = 312,
        Resource_devapp_Edit = 313,
        Resource_devapp_Create = 314,

        Resource_player_Debug = 315,
        Resource_player_LiveView = 316,

        Resource_publish_trigger = 317,

        /// <summary>
        /// Resource_devapp, 318, is numbered apart from the devapp codes 310 to 314.
        /// </summary>
        Resource_devapp = 318,

        Resource_tag_View = 319,
        Resource_tag_Delete = 320,

        Resource_tag_ViewDetail = 321,
        Resource_tag_Edit = 322,
        Resource_tag_Create = 323,
        Resource_group_ImportADGroups = 324,

        Resource_tagfilter_View = 325,
        Resource_tagfilter_Delete = 326,

        Resource_tagfilter_ViewDetail = 327,
        Resource_tagfilter_Edit = 328,
        Resource_tagfilter_Create = 329,
        /// <summary>
        /// TagView, 330, joins the Booking_ChooseScreen views 67 to 70; there is no matching code
        /// among the Calendar_ChooseScreen views 80 to 83.
        /// </summary>
        Booking_ChooseScreen_TagView = 330,
        /// <summary>
        /// Resource_screen_Export, 331, is the highest code in use; a new member needs a number
        /// that no other member already has.
        /// </summary>
        Resource_screen_Export = 331,
    }

    /// <summary>
    /// Auto is 0, so an unset PlaybackModes value reads as Auto.
    /// </summary>
    public enum PlaybackModes
    {
        Auto = 0,
        Live = 1,
        Snapshots = 2,
    }

    /// <summary>
    /// Unknown is 0, the value of an unset field; the twelve codes from 1 to 12 each name one
    /// player kind.
    /// </summary>
    public enum PlayerTypes
    {
        Unknown = 0,
        WinPlayer = 1,
        Smil = 2,
        Samsung = 3,
        NetX = 4,
        Rss = 5,
        Android = 6,
        Sony = 7,
        Philips = 8,
        GenericHtml5 = 9,
        Valvavel3DPlayer = 10,
        WebPlayer = 11,
        LG = 12,
    }

    /// <summary>
    /// An unset ScopeType reads as Identity.
    /// </summary>
    public enum ScopeType
    {
        Identity = 0,
        Resource = 1,
    }

    /// <summary>
    /// Numbering starts at 1, so default(ServerCoreSecondaryTaskTypes) is 0, matches no member, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum ServerCoreSecondaryTaskTypes
    {
        UpdateAllChannelThumbnails = 1,
        UpdateAllMediaThumbnails = 2,
        UpdateMediaThumbnails = 3,
        UpdateMediaThumbnail = 4,
    }

    /// <summary>
    /// Output and Input are 0 and 1 here, the same numbers they have in ServicePluginType below.
    /// </summary>
    public enum ServerRoleType
    {
        Output = 0,
        Input = 1,
        Core = 2,
        Converter = 3,
        Publisher = 4,
    }

    /// <summary>
    /// An unset status reads as Queued. RunFailed, Aborted and Failed are three separate codes, 3
    /// to 5, so a test for one of them does not catch the other two.
    /// </summary>
    public enum ServerTaskStatuses
    {
        Queued = 0,
        Running = 1,
        Finished = 2,
        RunFailed = 3,
        Aborted = 4,
        Failed = 5,
    }

    /// <summary>
    /// Starts at 1, like ServerCoreSecondaryTaskTypes, so 0 has no name here either.
    /// </summary>
    public enum ServerTaskTypes
    {
        Conversion = 1,
        Core = 2,
    }

    public enum ServicePluginType
    {
        Output = 0,
        Input = 1,
    }

    public enum ServiceType
    {
        Server = 0,
        MediaServer = 1,
        Sync = 2,
        Converter = 3,
        ConferenceImporter = 4,
    }

    /// <summary>
    /// Normal is 0, so a site whose type is never set counts as Normal and not Root.
    /// </summary>
    public enum SiteTypes
    {
        Normal = 0,
        Root = 1,
    }

    public enum SubjectTypes
    {
        Global = 0,
        Ppid = 1,
    }

    /// <summary>
    /// Sliding is 0, the value of an unset field.
    /// </summary>
    public enum TokenExpiration
    {
        Sliding = 0,
        Absolute = 1,
    }

    /// <summary>
    /// ReUse is 0, so a usage that is never set reads as ReUse rather than OneTimeOnly.
    /// </summary>
    public enum TokenUsage
    {
        ReUse = 0,
        OneTimeOnly = 1,
    }

    /// <summary>
    /// None is 0, the value an unset action takes.
    /// </summary>
    public enum TriggerActions
    {
        None = 0,
        Show = 1,
        Hide = 2,
        Script = 3,
    }

    /// <summary>
    /// 4 is skipped: SiteAdmin is 3 and SystemAccount is 5, so casting 4 gives an unnamed value
    /// that Enum.IsDefined rejects. An unset value reads as Player.
    /// </summary>
    public enum UserTypes
    {
        Player = 0,
        Normal = 1,
        Admin = 2,
        SiteAdmin = 3,
        SystemAccount = 5,
    }

}
