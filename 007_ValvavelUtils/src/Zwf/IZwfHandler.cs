#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using AldeVel.Models.Settings;
using Valvavel.Utils.Zwf.Feed;
#endregion

namespace Valvavel.Utils.Zwf
{
    /// <summary>
    /// The purpose of this interface is to define the API that must be implemented by 
    /// all concrete ZwfHandler classes.
    /// </summary>
    /// <remarks>
    /// This is the API for dealing with the Zwf and Wgt objects. Depending on the Zipped 
    /// content, it will identify wether the object is a Zwf or Wgt object and release the 
    /// appropriate type.<p> A Zwf object is a widget that supports the smart signs player 
    /// to know what to do with it at runtime. Following standard (see http://www.w3.org/TR/widgets)
    /// </remarks>
    public interface IZwfHandler
    {
        /// <summary>
        /// Startup, edit and settings files are returned as FileInfo and may not exist on disk yet.
        /// </summary>
        FileInfo GetStartupFile();
        FileInfo GetEditFile();
        FileInfo GetSettingsFile();
        /// <summary>
        /// Takes the sxml file that holds the item's settings for startup.
        /// </summary>
        void PrepareForStartup(FileInfo sxmlFile);
        void PrepareForEdit();
        FileInfo CreateSxmlFile();
        /// <summary>
        /// Default duration, default tags, feeds and default settings are all read from or applied
        /// to the given sxml file, so it should come from CreateSxmlFile or an existing sxml file.
        /// </summary>
        TimeSpan GetDefaultDuration(FileInfo sxmlFile);
        string GetDefaultTags();
        bool IsUserEditableTime();
        List<IZwfFeed> GetFeeds(FileInfo sxmlFile);
        bool IsPreviewEnabled();
        bool IsPreloadEnabled();
        /// <summary>
        /// Returns the version as a string.
        /// </summary>
        string Version();
        void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings);
        string GetDisplayName();
    }
}
