/*
 * Pairs one FolderPermissionTypes value with one Group; MediaFolder keeps a list of these pairs.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class FolderPermission : Entity {
        public FolderPermissionTypes PermissionType { get; set; }
        public Group Group { get; set; }
        
        public FolderPermission() {}

        /// <summary>
        /// The folderPermission parameter is the permission type value, not a FolderPermission
        /// object.
        /// </summary>
        public FolderPermission(FolderPermissionTypes folderPermission, Group group) {            
            PermissionType = folderPermission;
            Group = group;
        }
    }
}
