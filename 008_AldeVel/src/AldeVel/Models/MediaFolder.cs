/*
 * Resource for a media folder tree. Each folder points to its Parent, holds child Folders and
 * Media, and carries group links, folder permissions, a size, a maximum size and flags. Every
 * constructor starts Folders, Media, Groups and FolderPermissions as empty lists. Parent stays
 * null unless the full constructor is given one. SessionPermission holds a permission value for
 * the folder, and StopInheritance is the only patchable member declared here.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;
using AldeVel.Attributes;

namespace AldeVel.Models
{
	public class MediaFolder : GroupResource
    {
        public MediaFolder()
        {
			Folders = new List<MediaFolder>();
			Media = new List<Media>();
			Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        public MediaFolder(int id)
        {
            Id = id;
			Folders = new List<MediaFolder>();
			Media = new List<Media>();
			Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        /// <summary>
        /// Stores parent as given but does not add this folder to parent.Folders, so callers must
        /// keep both sides of the link in step. Size is not set and stays 0.
        /// </summary>
        public MediaFolder(int id, string name, string description, string path, bool isDataSource, bool isPublic, long maxSize, MediaFolder parent, FolderTypes type)
        {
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
            FolderPermissions = new List<FolderPermission>();
        }
        
        public bool IsDataSource { get; set; }
		public string Path { get; set; }
		public Media FolderMediaItem { get; set; }
		public DataSource DataSource { get; set; }
		public long Size { get; set; }
		public long MaxSize { get; set; }
		public FolderTypes Type { get; set; }
		public ResourceTypes ResourceType { get; set; }
        public bool PublishAsPodcast { get; set; }
        public bool IsPublic { get; set; }

        public FolderPermissionTypes SessionPermission { get; set; }

        /// <summary>
        /// Parent is marked Changable, while the child lists carry no mark.
        /// </summary>
        [Changable]
		public MediaFolder Parent { get; set; }

        public List<MediaFolder> Folders { get; set; }
        public List<Media> Media { get; set; }
        public List<FolderPermission> FolderPermissions { get; set; }

	    [Patchable]
	    public bool StopInheritance { get; set; }
    }
}
