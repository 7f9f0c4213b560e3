/*
 * Declares a media store in which most members address one item by identifier, extension, site
 * identifier and MediaStorageCategories, and add, read, check, locate or delete that item.
 * ZipFolder, DeleteFolder and GetRelativeFilePaths leave out the extension. The move, copy and
 * RenameMedia members take no category; instead they take old and new identifiers or sites. One
 * AddFile overload takes only a file and a folder name, outside this addressing scheme.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace AldeVel.Services
{
    public interface ICoreMediaStorage
    {
        void AddFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, FileInfo sourceFile);
        void AddFolder(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, DirectoryInfo sourceFolder);
        FileInfo ZipFolder(string identifier, string siteIdentifier, MediaStorageCategories category);
        /// <summary>
        /// Unlike the other AddFile, this overload names its target by a plain folder string, with
        /// no identifier, site or category.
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
        bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier);
        bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier, string extension, string siteIdentifier);
        bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier, string newExtension);
        /// <summary>
        /// RenameThumbnail takes a category but no site identifier, unlike the single-item members
        /// above it.
        /// </summary>
        bool RenameThumbnail(string identifier, string extension, MediaStorageCategories category, string newIdentifier);
        void DeleteFolder(string identifier, string siteIdentifier, MediaStorageCategories category);
        List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, MediaStorageCategories category);
    }

}
