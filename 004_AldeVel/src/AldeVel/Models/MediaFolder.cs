/*
 * Models a media library folder in a tree: each folder has a Parent and child Folders, holds Media
 * items, can link to a DataSource, and carries sizes, a type, per-group folder permissions and a
 * StopInheritance flag. Groups and IsPublic come from the base classes.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class MediaFolder : GroupResource {
        public bool IsDataSource { get; set; }
        public string Path { get; set; }
        public string FullPath { get; set; }
        public Media FolderMediaItem { get; set; }
        public DataSource DataSource { get; set; }
        /// <summary>
        /// Size and MaxSize are stored values; nothing here checks Size against MaxSize.
        /// </summary>
        public long Size { get; set; }
        public long MaxSize { get; set; }
        public FolderTypes Type { get; set; }
        public ResourceTypes ResourceType { get; set; }
        public bool PublishAsPodcast { get; set; }
        public FolderPermissionTypes SessionPermission { get; set; }
        [Changable]
        public MediaFolder Parent { get; set; }
        public List<MediaFolder> Folders { get; set; }
        public List<Media> Media { get; set; }
        public List<FolderPermission> FolderPermissions { get; set; }
        [Patchable]
        public bool StopInheritance { get; set; }        

        public MediaFolder() {
            Folders = new List<MediaFolder>();
            Media = new List<Media>();
            Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        public MediaFolder(int id) {
            Id = id;
            Folders = new List<MediaFolder>();
            Media = new List<Media>();
            Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        /// <summary>
        /// Unlike the other two constructors this one leaves FolderPermissions null. The parent is
        /// stored by reference, but this folder is not added to parent.Folders.
        /// </summary>
        public MediaFolder(int id, string name, string description, string path, bool isDataSource, bool isPublic, long maxSize, MediaFolder parent, FolderTypes type) {
            Id = id;
            Name = name;
            Description = description;
            Path = path;
            IsDataSource = isDataSource;
            IsPublic = isPublic;
            MaxSize = maxSize;
            Parent = parent;
            Type = type;
            Folders = new List<MediaFolder>();
            Media = new List<Media>();
            Groups = new List<Group>();
        }
    }
}
