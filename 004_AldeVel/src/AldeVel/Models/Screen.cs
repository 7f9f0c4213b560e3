/*
 * Models a screen linked to a Player: active, license and online flags, layout and render
 * properties, the layers placed on it, location, folder, type and sharing state. Both constructors
 * create ScreenLayers; the other references start null.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class Screen : GroupResource {
        [Patchable]
        public bool IsActive { get; set; }
        public bool HasLicense { get; set; }
        public bool IsOnline { get; set; }
        [Changable]
        public Player Player { get; set; }
        [Changable]
        public ScreenLayout ScreenLayout { get; set; }
        [Updatable]
        public RenderProperties RenderProperties { get; set; }
        public List<ScreenLayer> ScreenLayers { get; set; }
        public int PrimaryLayerId { get; set; }
        /// <summary>
        /// The coordinates are single-precision floats, so near 100 degrees the step between
        /// neighbouring values is 2^-17, about 0.0000076 degrees.
        /// </summary>
        public float LocationLat { get; set; }
        public float LocationLong { get; set; }
        [Changable]
        public ScreenFolder Folder { get; set; }
        public string Status { get; set; }
        public bool IsFavorite { get; set; }
        public ScreenTypes ScreenType { get; set; }
        public PlayerTypes PlayerType { get; set; }       
        public bool IsShared { get; set; }
        public string ShareToken { get; set; }

        public Screen() {
            ScreenLayers = new List<ScreenLayer>();
        }

        public Screen(int id) {
            Id = id;
            ScreenLayers = new List<ScreenLayer>();
        }

    }
}
