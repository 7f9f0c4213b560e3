/*
 * Defines one layer entry in a ScreenLayout, with the same placement settings that ScreenLayer has
 * plus a back reference to the layout, a default channel layer and an open property dictionary.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class ScreenLayoutLayer : Entity {
        public Layer Layer { get; set; }
        public RenderProperties RenderProperties { get; set; }
        public EffectProperties EffectProperties { get; set; }
        public LayerProfile LayerProfile { get; set; }
        public string DirectText { get; set; }
        public Trigger Trigger { get; set; }
        public Trigger TouchTrigger { get; set; }
        public TriggerActions TriggerAction { get; set; }
        public TriggerActions TouchTriggerAction { get; set; }

        public bool ShowEmptyLayer { get; set; }
        public ScreenLayout ScreenLayout { get; set; }
        public Layer DefaultChannel { get; set; }
        /// <summary>
        /// Never created here, so it stays null until assigned.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; }
        
        public ScreenLayoutLayer() { }

        /// <summary>
        /// The parameters share the property names, so this. picks the property; without it each
        /// parameter would be assigned to itself. EffectProperties, DirectText, TouchTrigger,
        /// TouchTriggerAction and ShowEmptyLayer are not set.
        /// </summary>
        public ScreenLayoutLayer(int id, Layer Layer, RenderProperties RenderProperties, LayerProfile LayerProfile, Trigger Trigger, TriggerActions TriggerAction, ScreenLayout ScreenLayout, Layer defaultChannel) {
            Id = id;
            this.Layer = Layer;
            this.RenderProperties = RenderProperties;
            this.LayerProfile = LayerProfile;
            this.Trigger = Trigger;
            this.TriggerAction = TriggerAction;
            this.ScreenLayout = ScreenLayout;
            this.DefaultChannel = defaultChannel;
        }
    }
}
