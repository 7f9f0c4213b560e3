/*
 * Describes a screen layout: its screens, example image, theme, layout layers, render properties
 * and screen type.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class ScreenLayout : GroupResource {
		public bool IsDefault { get; set; }
		[Updatable]
		public List<Screen> Screens { get; set; }
		/// <summary>
		/// ScreenCount is its own field, not computed from Screens, which neither constructor
		/// creates, so Screens may be null.
		/// </summary>
		public int ScreenCount { get; set; }
		[Changable]
		public Media ExampleImage { get; set; }
	    [Changable]
	    public ScreenLayoutTheme Theme { get; set; }
        [Updatable]
		public List<ScreenLayoutLayer> ScreenLayoutLayers { get; set; }
        public RenderProperties RenderProperties { get; set; }
        public ScreenTypes ScreenType { get; set; }
        
        public ScreenLayout() {
            ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }

        public ScreenLayout(int id) {
            Id = id;
            ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }
    }
}
