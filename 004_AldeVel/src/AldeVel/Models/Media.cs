/*
 * Describes one media item: its file details (size, extension, checksum, dimensions, path, URL),
 * default duration, type, status, folder, an optional validity window, and links to layers,
 * bookings, themes and other media. Children, UsedMedia and MediaUsedBy let one item refer to
 * other media items. The three constructors do not create the same lists, so which collections may
 * be null depends on the one used.
 */
using AldeVel.Models.Base;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class Media : Resource {
        public long Size { get; set; }
        [Patchable]
        public TimeSpan DefaultDuration { get; set; }
        public bool IsOriginal { get; set; }
        public MediaTypes MediaType { get; set; }
        public string Extension { get; set; }
        public string Checksum { get; set; }
        [Changable]
        public MediaFolder Folder { get; set; }
        public Layer Channel { get; set; }
        public string FileName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string UpgradeIdentifier { get; set; }
        public string Path { get; set; }
        [Updatable]
        public BaseSettings DefaultSettings { get; set; }
        public MediaStatuses MediaStatus { get; set; }
        public List<Media> Children { get; set; }
        public MediaStatistic Statistic { get; set; }
        public int SortOrder { get; set; }
        public string MediaUrl { get; set; }
        /// <summary>
        /// Both ends of the window are nullable and may be unset; IsValid is a separate flag this
        /// class does not compute from them.
        /// </summary>
        public DateTimeOffset? ValidFrom { get; set; }
        public DateTimeOffset? ValidTo { get; set; }
        public bool IsValid { get; set; }
        public List<Layer> DirectMediaLayers { get; set; }
        public List<ScreenLayoutTheme> LogoInScreenLayoutThemes { get; set; }
        public List<ScreenLayoutTheme> BackgroundInScreenLayoutThemes { get; set; }
        public bool IsShortcut { get; set; }
        public SmartMetaData MetaData { get; set; }
        public string ExcludeTags { get; set; }
        public List<Booking> Bookings { get; set; }
        /// <summary>
        /// MFolder is a second MediaFolder reference beside Folder; nothing here keeps the two in
        /// step.
        /// </summary>
        public MediaFolder MFolder { get; set; }
        public DateTimeOffset? ThumbnailCreateDate { get; set; }
        public List<Media> UsedMedia { get; set; } 
        public List<Media> MediaUsedBy { get; set; } 

        /// <summary>
        /// Creates all seven lists empty so items can be added at once.
        /// </summary>
        public Media() {
            Children = new List<Media>();
            DirectMediaLayers = new List<Layer>();
            LogoInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            BackgroundInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Bookings = new List<Booking>();
            UsedMedia = new List<Media>();
            MediaUsedBy = new List<Media>();
        }

        /// <summary>
        /// Same seven empty lists as the parameterless constructor, plus the Id.
        /// </summary>
        public Media(int id) {
            Children = new List<Media>();
            DirectMediaLayers = new List<Layer>();
            LogoInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            BackgroundInScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Bookings = new List<Booking>();
            UsedMedia = new List<Media>();
            MediaUsedBy = new List<Media>();
            Id = id;
        }

        /// <summary>
        /// Sets file and type details but creates only Children, Bookings, UsedMedia and
        /// MediaUsedBy; DirectMediaLayers, LogoInScreenLayoutThemes and
        /// BackgroundInScreenLayoutThemes stay null, so code reading them must check first.
        /// </summary>
        public Media(int id, string name, long size, TimeSpan defaultDuration, bool isOriginal, MediaTypes mediaType, string extension, string fileName, int width, int height, string upgradeIdentifier, MediaStatuses mediaStatus)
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
            UsedMedia = new List<Media>();
            MediaUsedBy = new List<Media>();
        }
    }
}
