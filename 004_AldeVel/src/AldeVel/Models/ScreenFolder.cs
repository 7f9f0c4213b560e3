/*
 * Builds a folder tree for screens: each folder has a Parent, child Folders and the Screens it
 * contains, plus a path, type and TreeLevel. All three constructors create both lists empty.
 */
using AldeVel.Models.Base;
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class ScreenFolder : Resource {
        public string Path { get; set; }
        public FolderTypes Type { get; set; }
        public ResourceTypes ResourceType { get; set; }
        [Changable]
        public ScreenFolder Parent { get; set; }
        public List<ScreenFolder> Folders { get; set; }
        public List<Screen> Screens { get; set; }
        public int TreeLevel { get; set; }

        public ScreenFolder() {
            Folders = new List<ScreenFolder>();
            Screens = new List<Screen>();
        }

        public ScreenFolder(int id) {
            Id = id;
            Folders = new List<ScreenFolder>();
            Screens = new List<Screen>();
        }

        /// <summary>
        /// The parent is stored by reference only; this folder is not added to parent.Folders, and
        /// TreeLevel stays 0 unless set elsewhere.
        /// </summary>
        public ScreenFolder(int id, string name, string description, string path, ScreenFolder parent, FolderTypes type) {
            Id = id;
            Name = name;
            Description = description;
            Path = path;
            Parent = parent;
            Type = type;
            Folders = new List<ScreenFolder>();
            Screens = new List<Screen>();
        }
    }
}
