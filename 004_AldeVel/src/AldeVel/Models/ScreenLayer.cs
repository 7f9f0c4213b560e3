/*
 * Places one Layer on one Screen and holds that placement's settings: render and effect
 * properties, layer profile, direct text, a trigger and a touch trigger with their actions, and
 * the ShowEmptyLayer flag.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;

using AldeVel.Attributes;

namespace AldeVel.Models {
    public class ScreenLayer : Resource {
        [Changable]
        public Layer Layer { get; set; }
        [Changable]
        public Screen Screen { get; set; }
        [Updatable]
        public RenderProperties RenderProperties { get; set; }
        [Updatable]
        public EffectProperties EffectProperties { get; set; }
        [Changable]
        public LayerProfile LayerProfile { get; set; }
        public string DirectText { get; set; }
        [Changable]
        public Trigger Trigger  { get; set; }
        [Changable]
        public Trigger TouchTrigger { get; set; }
        public TriggerActions TriggerAction { get; set; }
        public TriggerActions TouchTriggerAction { get; set; }
        public bool ShowEmptyLayer { get; set; }

        public ScreenLayer() { }

        /// <summary>
        /// Sets only the id and the two ends of the link; every other setting keeps its default.
        /// </summary>
        public ScreenLayer(int id, Layer layer, Screen screen) {
            Id = id;
            Screen = screen;
            Layer = layer;
        }
    }
}
