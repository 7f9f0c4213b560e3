using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AldeVel.Attributes;
using AldeVel.Entities.Types;
using AldeVel.Interfaces.Bases;
using AldeVel.Interfaces.Exceptions;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Profiles;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;


///////////////////////////////////////////////////////////////////////////////////////
// Models
///////////////////////////////////////////////////////////////////////////////////////
namespace AldeVel.Models
{
    public class Media : Resource
    {
        /// <summary>
        /// All collections start empty, so callers can add to them without a null check.
        /// </summary>
        public Media()
        {
            Children = new List<Media>();
            DirectMediaLayers = new List<Layer>();
            LogoInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            BackgroundInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Bookings = new List<Booking>();
        }
        public Media(int id)
        {
            Children = new List<Media>();
            DirectMediaLayers = new List<Layer>();
            LogoInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            BackgroundInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Bookings = new List<Booking>();
            Id = id;
        }

        /// <summary>
        /// This constructor leaves DirectMediaLayers and both theme lists null, unlike the other
        /// two constructors. Code that uses an instance built here must check those lists for null.
        /// </summary>
        public Media(int id, string name, long size, TimeSpan defaultDuration, bool isOriginal, MediaTypes mediaType,
            string extension, string fileName, int width, int height,
            string upgradeIdentifier, MediaStatuses mediaStatus)
        {
            Id = id;
            Name = name;
            FileName = fileName;
            Extension = extension;
            MediaType = mediaType;
            DefaultDuration = defaultDuration;
            IsOriginal = isOriginal;
            Size = size;
            Width = width;
            Height = height;
            UpgradeIdentifier = upgradeIdentifier;
            MediaStatus = mediaStatus;
            Children = new List<Media>();
            Bookings = new List<Booking>();
        }
        public long Size { get; set; }

        [Patchable]
        public TimeSpan DefaultDuration { get; set; }

        public bool IsOriginal { get; set; }
        public MediaTypes MediaType { get; set; }
        public string Extension { get; set; }

        [Changable]
        public MediaFolder Folder { get; set; }

        public Layer Channel { get; set; }
        public string FileName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public string UpgradeIdentifier { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// This setting applies to all content connected to a layer <br/>
        /// except for players derived from MaxSetting: that one settings are defined per player (local setting)
        /// </summary>
        [Updatable]
        public Settings.BaseSettings DefaultSettings { get; set; }

        /// <summary>
        /// Asset compiling status
        /// </summary>
        public MediaStatuses MediaStatus { get; set; }
        /// <summary>
        /// List of media if in a Folder Resource
        /// </summary>
        /// 
        public List<Media> Children { get; set; }
        /// <summary>
        /// The Media Playtime statistics
        /// </summary>
        public MediaStatistic Statistic { get; set; }
        /// <summary>
        /// The sort order in the Media Resource
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// The url to the Media served by the Resource Api
        /// </summary>
        public string MediaUrl { get; set; }
        
        /// <summary>
        /// Indicates the date time offset from when a media becomes valid.
        /// </summary>
        public DateTimeOffset? ValidFrom { get; set; }

        /// <summary>
        /// Indicates the date time offset until when a media remains valid.
        /// </summary>
        public DateTimeOffset? ValidTo { get; set; }

        /// <summary>
        /// The media is directly connected to a layer and inheritance does not apply
        /// </summary>
        public List<Layer> DirectMediaLayers { get; set; }

        /// <summary>
        /// List of screen layout themes using this media as icon
        /// </summary>
        public List<ScreenLayoutTheme> LogoInScreenLayoutThemes { get; set; }

        /// <summary>
        /// List of screen layout themes using this media as background
        /// </summary>
        public List<ScreenLayoutTheme> BackgroundInScreenLayoutThemes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the original file should be copied during upload
        /// </summary>
        public bool IsShortcut { get; set; }

        /// <summary>
        /// Valvavel Meta data that informs about the events involved with this media 
        /// </summary>
        public Settings.SmartMetaData MetaData { get; set; }

        /// <summary>
        /// A user defined comma separated list of tags 
        /// This tag list will be used to exclude folder which contains one of these tags from search operation using to_exclude_folders in api filtering
        /// This tag list will be use to exclude Media which contains one of these tags from media synchronisation
        /// </summary>
        public string ExcludeTags { get; set; }

        /// <summary>
        /// List of Bookings 
        /// </summary>
        public List<Booking> Bookings { get; set; }
    }
}
namespace AldeVel.Models
{
    public class Player : ConnectedDevice
    {
        public Player()
        {
            Screens = new List<Screen>();
        }

        /// <summary>
        /// Screens stays null here, while the parameterless constructor gives an empty list.
        /// </summary>
        public Player(int id)
        {
            Id = id;
        }
        [Updatable]
        public Common.RenderProperties RenderProperties { get; set; }

        [Updatable]
        public List<Screen> Screens { get; set; }

        public PlayerTypes PlayerType { get; set; }

        /// <summary>
        /// Gets or sets the media server.
        /// </summary>
        /// <value>
        /// The media server.
        /// </value>
        [Changable]
        public Service MediaServer { get; set; }

        [Changable]
        public PlayerProfile PlayerProfile { get; set; }
        
        public string RegistrationCode { get; set; }

        public DateTimeOffset? ScreenshotCreatedDate { get; set; }
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// Both constructors create ScreenLayers, so that list is never null after construction.
    /// </summary>
    public class Screen : GroupResource
    {
        public Screen()
        {
            ScreenLayers = new List<ScreenLayer>();
        }

        public Screen(int id)
        {
            Id = id;
            ScreenLayers = new List<ScreenLayer>();
        }
        /// <summary>
        /// is set to false when setting up screen. 
        /// Set to true when a user puts a license on the screen
        /// </summary>
        [Patchable]
        public bool IsActive { get; set; }

        public bool HasLicense { get; set; }

        public bool IsOnline { get; set; }

        /// <summary>
        /// Gets or sets the player driving this screen
        /// </summary>
        [Changable]
        public Player Player { get; set; }

        /// <summary>
        /// Gets or sets the screen layout that determines the general position of this screen
        /// </summary>
        [Changable]
        public ScreenLayout ScreenLayout { get; set; }

        /// <summary>
        /// Gets or sets the Screen render properties specifying a released media that acts as screensaver.
        /// </summary>
        [Updatable]
        public Common.RenderProperties RenderProperties { get; set; }

        /// <summary>
        /// List of Screen Layers
        /// </summary>
        public List<ScreenLayer> ScreenLayers { get; set; }

        public int PrimaryLayerId { get; set; }

        public float LocationLat { get; set; }

        public float LocationLong { get; set; }

        [Changable]
        public ScreenFolder Folder { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// is set if the screen is marked as favorite
        /// </summary>
        public bool IsFavorite { get; set; }
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// ScreenLayoutLayers always starts empty, while Screens stays null in both constructors.
    /// </summary>
    public class ScreenLayout : Resource
    {
        public ScreenLayout()
        {
            ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }

        public ScreenLayout(int id)
        {
            Id = id;
            ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }

        /// <summary>
        /// Designates this screen layout as being the default wall
        /// </summary>
        public bool IsDefault { get; set; }
        /// <summary>
        /// All locations connected to this wall
        /// </summary>
        [Updatable]
        public List<Screen> Screens { get; set; }

        [Changable]
        public Media ExampleImage { get; set; }

        [Changable]
        public ScreenLayoutTheme Theme { get; set; }
        [Updatable]
        public List<ScreenLayoutLayer> ScreenLayoutLayers { get; set; }

        public Common.RenderProperties RenderProperties { get; set; }
    }

}
namespace AldeVel.Models
{
    public class Site : Resource
    {
        public Site()
        {
            Players = new List<Player>();
            ScreenLayouts = new List<ScreenLayout>();
            Users = new List<User>();
            Layers = new List<Layer>();
            Screens = new List<Screen>();
            UserProfiles = new List<UserProfile>();
            Services = new List<Service>();
            Triggers = new List<Trigger>();
            // Empty strings are set rather than null, so string operations on a new site do not
            // fail.
            Description = "";
            LDAPName = "";
            Licenses = new List<LicenseKey>();
            PlayerProfiles = new List<PlayerProfile>();
            SiteProfiles = new List<SiteProfile>();
            SiteThemes = new List<SiteTheme>();
            ScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Folders = new List<MediaFolder>();
        }

        /// <summary>
        /// Only Id is set. Every list, Description and LDAPName stay null, unlike the parameterless
        /// constructor, which sets them to empty values.
        /// </summary>
        public Site(int Id)
        {
            this.Id = Id;
        }

        [Patchable]
        public string LDAPName { get; set; }

        /// <summary>
        /// Gets or sets the site parent.
        /// </summary>
        /// <value>
        /// The site parent.
        /// </value>
        [Changable]
        public Site Parent { get; set; }

        public string Path { get; set; }

        public SiteTypes SiteType { get; set; }

        /// <summary>
        /// Gets or sets the theme assigned to this site or the global site
        /// </summary>
        [Changable]
        public SiteTheme Theme { get; set; }

        /// <summary>
        /// Specifies the Render properties for this site.
        /// </summary>
        public Settings.BaseSettings Settings { get; set; }

        public long UsedMediaStorage { get; set; }

        [Patchable]
        public long MediaStorageCapacity { get; set; }

        /// <summary>
        /// Specifies settings that will be applied to the profiles that belongs to this site.
        /// Will only be visible for User that are admins
        /// </summary>
        public List<SiteProfile> SiteProfiles { get; set; }

        /// <summary>
        /// Specifies settings that will be applied to the profiles that belongs to this site.
        /// Will only be visible for User that are admins
        /// </summary>
        public List<SiteTheme> SiteThemes { get; set; }

        /// <summary>
        /// Specifies settings that will be applied to the profiles that belongs to this site.
        /// Will only be visible for User that are admins
        /// </summary>
        public List<ScreenLayoutTheme> ScreenLayoutThemes { get; set; }

        /// <summary>
        /// Lists all or a set of filtered licenses connected to this site
        /// </summary>
        public List<LicenseKey> Licenses { get; set; }

        /// <summary>
        /// List all services connected to this site
        /// </summary>
        public List<Service> Services { get; set; }

        /// <summary>
        /// List all triggers connected to this site
        /// </summary>
        public List<Trigger> Triggers { get; set; }

        /// <summary>
        /// Specifies settings that are available for the profiles that belongs to this site.
        /// Will only be visible for User that are admins
        /// </summary>
        public List<PlayerProfile> PlayerProfiles { get; set; }

        /// <summary>
        /// List all users administeres from the site
        /// </summary>
        public List<User> Users { get; set; }

        /// <summary>
        /// Lists all or a set of filtered screens connected to this site
        /// </summary>
        public List<Screen> Screens { get; set; }

        /// <summary>
        /// Lists all layers connected to this site
        /// </summary>
        public List<Layer> Layers { get; set; }

        /// <summary>
        /// List all Playsers belonging to this site
        /// </summary>
        public List<Player> Players { get; set; }

        /// SS8 specific
        public List<ScreenLayout> ScreenLayouts { get; set; }

        /// <summary>
        /// Lists the user profiles belonging to this site
        /// </summary>
        public List<UserProfile> UserProfiles { get; set; }

        public SiteProfile SiteProfile { get; set; }

        public List<Site> Children { get; set; }

        /// <summary>
        /// Holds all user rights on this site
        /// </summary>
        public List<Permission> Permissions { get; set; }

        /// <summary>
        /// Gets or sets the user folder.
        /// </summary>
        /// <value>
        /// The user folder.
        /// </value>
        public List<MediaFolder> Folders { get; set; }

        /// <summary>
        /// This is the hosted site CustomerID
        /// </summary>
        [Patchable]
        public long CustomerId { get; set; }
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// SmartTelly resource class
    /// </summary>
    public class Screenshot : Entity
    {
        public Screenshot()
        { }

        public Screenshot(int id)
        {
            Id = id;
        }
        /// <summary>
        /// The SmartTelly player
        /// </summary>
        public Player Player { get; set; }

        /// <summary>
        /// The Screenshot name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The date when the screenshot was created
        /// </summary>
        public DateTimeOffset CreateDate { get; set; }
    }

    /// <summary>
    /// Folder Permissions for Media
    /// </summary>
    /// 
    public class FolderPermission : Entity
    {
        public FolderPermission()
        {
        }

        public FolderPermission(FolderPermissionTypes folderPermission, Group group)
        {
            PermissionType = folderPermission;
            Group = group;
        }

        public FolderPermissionTypes PermissionType { get; set; }

        public Group Group { get; set; }
    }
}
namespace AldeVel.Models
{
    public class UserEnvironment : Entity
    {
        public UserEnvironment()
        {
        }

        public User User { get; set; }
        public SiteTheme SiteTheme { get; set; }
        public Site ActiveSite { get; set; }
        public List<Site> Sites { get; set; }
        public List<Permission> Permissions { get; set; }
        public Settings.BaseSettings Settings { get; set; }
        public bool RunSetup { get; set; }
        public List<HelpText> HelpTexts { get; set; }
        public string ServerName { get; set; }
        public bool AdIsActive { get; set; }
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// Represents a administrator that is authorized to view and edit assets within the system. <br/>
    /// A User belongs to a site and may see that site and its children. <br/>
    /// A master administrator/account may see all sites and create new ones.
    /// </summary>
    public class User : GroupResource
    {
        public User()
        {
        }

        public User(int id) {Id = id;}

        /// <summary>
        /// Gets or sets the user's name used for signing in.
        /// </summary>
        /// <value>
        /// Max length: 64<br/>
        /// </value>
        [StringLength(64, ErrorMessage = "max 64 chars")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the user's password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Usertype (compiled on server side). <br/>
        /// Only used for reflection by derived types.
        /// </summary>
        /// <value>
        /// The role.
        /// </value>
        public UserTypes UserType { get; set; }

        /// <summary>
        /// Gets or sets the user's email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        [Patchable]
        public string Email { get; set; }

        public string WebBrowser { get; set; }
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Gets or sets the user profile containing settings and permissions.
        /// </summary>
        /// <value>
        /// The user profile.
        /// </value>
        [Changable]
        public UserProfile UserProfile { get; set; }
        public Site ActiveSite { get; set; }
        public bool ChangePasswordOnFirstLogon { get; set; }
        public DateTimeOffset LastChangedPassword { get; set; }
        public Group PrivateGroup { get; set; }
        public MediaFolder PrivateFolder { get; set; }

        /// <summary>
        /// disables this user from further login's
        /// </summary>
        [Patchable]
        public bool DisableLogin { get; set; }

        /// <summary>
        /// Overrides user profile DisableLogin
        /// </summary>
        [Patchable]
        public string LockReason { get; set; }

        /// <summary>
        /// Overrides user profile Settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public Settings.BaseSettings Settings { get; set; }


        public string Language { get; set; }

        /// <summary>
        /// Used if this user is a UI user/has customized profile and settings
        /// </summary>
        public string UserProfileName { get; set; }

        /// <summary>
        /// AD's unique security identifier
        /// </summary>
        [Patchable]
        public string ADSID { get; set; }
    }
}

namespace AldeVel.Models.Profiles
{
    /// <summary>
    /// A new profile defaults to UserTypes.Normal, with empty user and permission lists.
    /// </summary>
    public class UserProfile : BaseProfile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfile"/> class.
        /// </summary>
        public UserProfile()
        {
            UserType = UserTypes.Normal;
            Users = new List<User>();
            Permissions = new List<Permission>();
        }

        /// <summary>
        /// Gets or sets the name of the LDAP group.
        /// </summary>
        /// <value>
        /// The name of the LDAP group.
        /// </value>
        [Patchable]
        public string LDAPName { get; set; }

        /// <summary>
        /// Gets or sets all users bound to this profile
        /// </summary>
        /// 
        [Updatable]
        public List<User> Users { get; set; }


        [Patchable]
        public UserTypes UserType { get; set; }
        public List<Permission> Permissions { get; set; }
    }
}
namespace AldeVel.Models
{
    public class ServiceVersion : Resource
    {
        public bool IsActive{ get; set; }
        
        public ServiceVersion() { }

        public string Version { get; set; }

        public Media Media { get; set; }
    }
}
namespace AldeVel.Models
{
    public class PlayerVersion : Resource
    {
        [Patchable]
        public string Version { get; set; }

        [Patchable]
        public string VersionKey { get; set; }

        /// <summary>
        /// Gets or sets the type of the player.
        /// </summary>
        /// <value>
        /// The type of the player.
        /// </value>
        public PlayerTypes PlayerType { get; set; }

        [Patchable]
        public bool IsActive { get; set; }

        public Media Media { get; set; }

        public PlayerVersion() { }
    }
}

namespace AldeVel.Models
{
    public class WidgetFile : Entity
    {
        public String name { get; set; }
        public long size { get; set; }
        public String type { get; set; }

        public WidgetFile()
        {
        }

    }
}

namespace AldeVel.Models
{
    public class WidgetFileData : Entity
    {
        public String fileName { get; set; }
        public String fileContent { get; set; } // base 64 bytes
        public String workingFolder { get; set; }
    }
}

// Entities
namespace AldeVel.Entities
{
    using System;
    using System.Runtime.Serialization;

    public class StatisticReport
    {
        public string playerIdentifier { get; set; }
        public string playerName { get; set; }
        public string mediaIdentifier { get; set; }
        public string mediaName { get; set; }
        public string mediaType { get; set; }
        public int count { get; set; }
    }
}


// For SS8 compatibility
namespace Valvavel.Contracts.Server.Definitions
{
    using System.Drawing.Imaging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using AldeVel.Entities;
    using AldeVel.Models.Common;
    using AldeVel.Interfaces.Bases;

    /// <summary>
    /// These are conversion settings whose ToString output serves as a key in converted file names.
    /// Any change to that output gives existing converted files a different key.
    /// </summary>
    public class ContentProperties
    {
        /// <summary>
        /// AllowRepeat starts as true in every constructor, so a default instance allows repeats.
        /// </summary>
        public ContentProperties()
        {
            AllowRepeat = true;
        }

        /// <summary>
        /// Used when nothing sets a size limit. MaxSize is Int32.MaxValue and the refresh interval
        /// is one minute. The given dictionary is kept as the same instance, not copied.
        /// </summary>
        public ContentProperties(int width, int height, int rotation, Dictionary<string, string> UrlReplace, FitModes fitMode)
            : this(width, height, rotation, Int32.MaxValue, new TimeSpan(0, 1, 0), fitMode)
        {
            this.UrlReplace = UrlReplace;
        }

        public ContentProperties(int width, int height, int rotation, int maxSize, TimeSpan refreshInterval, FitModes fitMode)
        {
            Width = width;
            Height = height;
            Rotation = rotation;
            MaxSize = maxSize;
            RefreshInterval = refreshInterval;
            FitMode = fitMode;
            AllowRepeat = true;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Rotation { get; set; }

        public int MaxSize { get; set; }

        public FitModes FitMode { get; set; }

        public bool ConvertToImage { get; set; }

        public bool UnpackOnServer { get; set; }

        public TimeSpan RefreshInterval { get; set; }

        /// <summary>
        /// These are public fields, not properties, and they start as PNG. Clone copies them, but
        /// they take no part in the key.
        /// </summary>
        public string ImageExtension = ".png";
        public ImageFormat ImageFormat = ImageFormat.Png;

        public bool AllowRepeat { get; set; }

        public bool IsThubmnail { get; set; }

        /// <summary>
        /// The default repeat limit is 9999. The setter accepts any value without checking it.
        /// </summary>
        private int _maxNumRepeats = 9999;
        public int MaxNumRepeats
        {
            get { return _maxNumRepeats; }
            set { _maxNumRepeats = value; }
        }

        public bool UnsubscribeAfterDownload { get; set; }

        public Dictionary<string, string> UrlReplace { get; set; }

        /// <summary>
        /// The plain form leaves out user data, so the key depends only on the conversion settings.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// MD5 is used here only to turn the user data into a fixed-length file-name part.
        /// </summary>
        private static byte[] GetHash(string inputString)
        {
            HashAlgorithm algorithm = MD5.Create();
            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so the result is always 32 characters long.
        /// </summary>
        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        public string ToString(bool includeUserData)
        {
            string result = "";
            try
            {
                // When includeUserData is true, UrlReplace is read for the keys {UserData1},
                // {UserData2} and {UserData3}. A missing key or a null UrlReplace counts as an
                // empty value.
                if (includeUserData)
                {
                    // Add UserData 1-3 to filename
                    for (int i = 0; i < 3; i++)
                    {
                        // A value of "unknown" or an empty value is skipped. For example, "A",
                        // "unknown" and "B" give "_A_B" before hashing.
                        string data;
                        if (UrlReplace != null && UrlReplace.TryGetValue("{UserData" + (i + 1) + "}", out data)
                            && data != "unknown" && !string.IsNullOrEmpty(data))
                            result += "_" + data;
                    }

                    // Append hash if necessary
                    result = GetHashString(result);
                }

                // Append settings
                if (IsThubmnail)
                    result += "_thumb";

                if (UnpackOnServer)
                    result += "_unpack";

                if (ConvertToImage)
                    result += "_toimg";
            }
            catch
            { }

            // The size part always leads the key. For example, Width 1920, Height 1080, Rotation
            // 90, MaxSize 500 and a non-stretch FitMode give "1920x1080r90r90s500m" followed by
            // the mode name, and then the suffixes.
            string sSetting = Width + "x" + Height;

            // Rotation is appended only for positive values, so a rotation of 0 or less leaves no
            // "r" part.
            if (Rotation > 0)
                sSetting += "r" + Rotation;

            if (Rotation > 0)
            {
                sSetting += "r" + Rotation;
            }

            // Zero, negative and Int32.MaxValue all count as "no limit" and add no "s" part. The
            // UrlReplace constructor passes Int32.MaxValue, so its keys never carry a size.
            if (MaxSize > 0 && MaxSize < Int32.MaxValue)
            {
                sSetting += "s" + MaxSize;
            }

            // Only non-stretch modes appear in the key, so stretch keys stay short. Renaming a
            // FitModes member changes the keys for that mode.
            if (FitMode != FitModes.stretch)
            {
                sSetting += "m" + FitMode;
            }

            return sSetting + result;
        }

        /// <summary>
        /// Clone copies only the listed members. AllowRepeat is reset to true by the constructor.
        /// MaxNumRepeats, UnpackOnServer, IsThubmnail and UnsubscribeAfterDownload are copied, so
        /// ToString for a clone matches the source. UrlReplace gets a new
        /// dictionary, so edits to the clone's map do not reach the source.
        /// </summary>
        public ContentProperties Clone()
        {
            return new ContentProperties(Width, Height, Rotation, MaxSize, RefreshInterval, FitMode)
            {
                ConvertToImage = this.ConvertToImage,
                UnpackOnServer = this.UnpackOnServer,
                IsThubmnail = this.IsThubmnail,
                MaxNumRepeats = this.MaxNumRepeats,
                UnsubscribeAfterDownload = this.UnsubscribeAfterDownload,
                ImageExtension = this.ImageExtension,
                ImageFormat = this.ImageFormat,
                UrlReplace = this.UrlReplace == null ? null : this.UrlReplace.ToDictionary(a => a.Key, b => b.Value)
            };
        }
    }
}
// For SS8 compatibility
namespace AldeVel.Server
{
    using Valvavel.Contracts.Server.Definitions;
    using System.IO;
    using LorvoDex.Server;
    using AldeVel.Models;

    /// <summary>
    /// The conversion entry is stored as given. WebEntry and ResultingMediaType are left unset by
    /// the constructor.
    /// </summary>
    public class PublishedMedia
    {
        public PublishedMedia(FileSystemInfo filePath, string url, Media media, IConversionEntry conversionEntry)
        {
            LocalFile = filePath;
            Media = media;
            Url = url;
            ConversionEntry = conversionEntry;
        }

        public FileSystemInfo LocalFile { get; set; }

        public string Url { get; set; }

        public Media Media { get; set; }

        public IWebEntry WebEntry { get; set; }

        public MediaTypes ResultingMediaType { get; set; }

        public LorvoDex.Server.IConversionEntry ConversionEntry { get; set; }
    }
}
namespace AldeVel.Models
{
    public enum AccessTokenType
    {
        /// <summary>
        /// JSON Web Token (self contained)
        /// </summary>
        Jwt,

        /// <summary>
        /// Reference Token (persisted)
        /// </summary>
        Reference
    }
}

namespace AldeVel.Models
{
    /// <summary>
    /// InternalBlackScreen is 10, well above Urgent, so it ranks highest in any priority comparison
    /// by value.
    /// </summary>
    public enum BookingPriority
    {
        Undefined = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Urgent = 4,
        InternalBlackScreen = 10
    }
}

namespace AldeVel.Models
{
    /// <summary>
    /// The numbers are set explicitly, so the values stay stable when stored or exchanged.
    /// Published is 0 and is the default value of an unset field.
    /// </summary>
    public enum BookingStatus
    { 
        Published = 0,
        Inactive = 1,
        Draft = 2,
        WaitingForApproval = 3,
        InMediaLibrary = 4,
        InTrash = 5,
        Unknown = 6,
        Template = 7,
        Disapproved = 8,
        InPreview = 9
    }
}
namespace AldeVel.Models
{
    public enum EmailTypes
    { 
        NewUser,
        ResetPassword,
        PlayerOffline
    }
}
namespace AldeVel.Models
{
    public enum Flows
    {
        /// <summary>
        /// Authorization code flow
        /// </summary>
        AuthorizationCode,

        /// <summary>
        /// Implicit flow
        /// </summary>
        Implicit,

        /// <summary>
        /// Hybrid flow
        /// </summary>
        Hybrid,

        /// <summary>
        /// Client credentials flow (for clients only)
        /// </summary>
        ClientCredentials,

        /// <summary>
        /// Resource owner password flow (for trusted clients only)
        /// </summary>
        ResourceOwner,

        /// <summary>
        /// Custom flow (Extension Grant)
        /// </summary>
        Custom        
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// The values are powers of two, so the types can be combined as bit flags. For example, Read |
    /// Write gives 3. None is 0 and marks no rights.
    /// </summary>
    public enum FolderPermissionTypes
    { 
        None = 0,
        Read = 1,
        Write = 2,
        Modify = 4
    }
}
namespace AldeVel.Models
{
    public enum FolderTypes
    {
        Normal,
        Root,
        SiteRoot, // ROOT FOLDER MEDIASTORE SITE PATH
        Private,
        Users,  // GENERAL USER FOLDER
        User, // PERSONAL USER FOLDER
        Datasource,
        Unknown,
        SiteTemp,
        UserPrivate,
        NewScreens
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// PrivateUserGroup is fixed at 18. The stored value must stay at 18 for existing data to keep
    /// its meaning.
    /// </summary>
    public enum GroupTypes
    {
        Normal = 0,
        PrivateUserGroup = 18
    }
}
namespace AldeVel.Models
{
    public enum InputDataTypes
    { 
        MediaLibraryFolder,
        Rss,
        Output,
        Internal
    }
}
namespace AldeVel.Models
{
    public enum LayerProfileTypes
    {
        Unknown,
        Primary,
        Rss,
        None,
        Background,
        Dependent, //LOGO
        Overlay // Launcher on top of layer
    }
}
namespace AldeVel.Models
{
    public enum LoginMode
    {
        AD_SSI,
        AD_Authenticate,
        Standard
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// Used within today's planned modules, all having the same <see cref="Media"/> booking mechanism.
    /// </summary>
    public enum MediaBookingModules
    {
        /// <summary>
        /// The module numbers start at 1, so 0 matches no module.
        /// </summary>
        LOCAL_FILE = 1,
        URL = 2,
        MEDIA_LIBRARY = 3,
        RSS = 4,
        PLAYER_UPGRADE = 5,
        VIDEO_STREAM = 6,
        SERVICE_UPGRADE = 7,
        SCREENSHOT = 8,    //Used from SmartTelly client only
        IMPORT = 9,
        LOCAL_CONVERTED_FILE = 10
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// Done is 0, so an unset MediaStatus reads as Done, not Converting.
    /// </summary>
    public enum MediaStatuses
    {
        Done,
        Converting,
        Failed
    }
}
namespace AldeVel.Models
{
    /// <summary>
    /// The values start at 1, so a default of 0 matches no named type. ImportZip and Internal sit
    /// apart at 99 and 100.
    /// </summary>
    public enum MediaTypes
    { 
        Image = 1,
        Video = 2,
        Url = 3,
        Rss = 4,
        PowerPoint = 5,
        Pdf = 6,
        Excel = 7,
        Flash = 8,
        Definition = 9,
        Sound = 10,
        Word = 11,
        ContentPackage = 12,
        Unknown = 13,
        VideoStream = 14,
        Msi = 15,
        Pkg = 16,
        Folder = 17,
        Channel = 18,
        HtmlWidget = 19,
        PowerPointTemplate = 20,
        Apk = 21,
        Msd = 22,
        Epk = 23,
        Bem = 24,

        ImportZip = 99,
        Internal = 100
    }
}
