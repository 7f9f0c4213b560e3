/*
 * Resource for a screen folder tree. Each folder points to its Parent and holds child Folders and
 * Screens, together with a text Path, a folder type, a resource type and a numeric TreeLevel.
 * Every constructor starts Folders and Screens as empty lists. The full constructor also sets
 * Parent but does not add this folder to the parent's Folders list. TreeLevel is never set by a
 * constructor and stays 0 until assigned.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class ScreenFolder : Resource
    {

        public ScreenFolder()
        {
			Folders = new List<ScreenFolder>();
			Screens = new List<Screen>();
        }

        public ScreenFolder(int id)
        {
            Id = id;
            Folders = new List<ScreenFolder>();
            Screens = new List<Screen>();
        }

        public ScreenFolder(int id, string name, string description, string path, ScreenFolder parent, FolderTypes type)
        {
            Id = id;
            Name = name;
            Description = description;
            Path = path;
			Parent = parent;
			Type = type;
			Folders = new List<ScreenFolder>();
			Screens = new List<Screen>();
        }

		public string Path { get; set; }
		public FolderTypes Type { get; set; }
		public ResourceTypes ResourceType { get; set; }

        [Changable]
		public ScreenFolder Parent { get; set; }

	    public List<ScreenFolder> Folders { get; set; }
	    public List<Screen> Screens { get; set; }
		public int TreeLevel { get; set; }
    }
}
