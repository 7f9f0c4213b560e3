/*
 * Storage contract for media files and folders, in which most members address an item by the tuple
 * of identifier, extension, site identifier and MediaStorageCategories value. Reads come back as a
 * local FileInfo, a Stream, a URL, a last-write time or an existence flag, while move, copy and
 * rename report their outcome as a bool. Folder-level calls drop the extension from the key, and
 * the URL getters work from a category or from the storage root. The category enum consumed by
 * every keyed call is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AldeVel.Services {
    public interface ICoreMediaStorage {
        void AddFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, FileInfo sourceFile);
        void AddFolder(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, DirectoryInfo sourceFolder);
        FileInfo ZipFolder(string identifier, string siteIdentifier, MediaStorageCategories category);
        /// <summary>
        /// This overload takes no key tuple and names a target folder directly.
        /// </summary>
        void AddFile(FileInfo sourceFile, string folder);
        void DeleteFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        FileInfo GetLocalFileInfo(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        Stream GetFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        string GetMediaUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        DateTime GetLastWriteTime(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        bool Exist(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        string GetFolderUrl(MediaStorageCategories category);
        string GetRootFolderUrl(bool relativePath);
        /// <summary>
        /// Moving and copying between sites takes no category, unlike the other keyed calls.
        /// </summary>
        bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier);
        bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier, string extension, string siteIdentifier);
        bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier, string newExtension);
        /// <summary>
        /// Thumbnail renaming takes a category but no site identifier.
        /// </summary>
        bool RenameThumbnail(string identifier, string extension, MediaStorageCategories category, string newIdentifier);
        void DeleteFolder(string identifier, string siteIdentifier, MediaStorageCategories category);
        List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, MediaStorageCategories category);
    }

    /// <summary>
    /// Playlist is fixed at 4 and later members count on from it, so PlayerThumbnails is 5 and
    /// Thumbnails 14; Media is 0, LayerThumbnails 2, and no member has value 3.
    /// </summary>
    public enum MediaStorageCategories {
        Media,
        ScreenLayoutThumbnails,
        LayerThumbnails,
        Playlist = 4,
        PlayerThumbnails,
        ScreenThumbnails,
        BookingThumbnails,
        MediaThumbnails,
        FeedThumbnails,
        ScreenLayoutThemeThumbnails,
        SiteThemeThumbnails,
        SiteRoot,
        Assets,
        Thumbnails
    }
}
