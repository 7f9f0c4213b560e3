/*
 * Entity linking a layer to a screen layout, with its render properties, layer profile, trigger
 * and trigger action. It also holds a second Layer reference used as the default channel.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class ScreenLayoutLayer : Entity
    {
        public Layer Layer { get; set; }

        public RenderProperties RenderProperties { get; set; }

        public LayerProfile LayerProfile { get; set; }

        public Trigger Trigger { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public ScreenLayout ScreenLayout { get; set; }

        public Layer DefaultChannel { get; set; }

        public ScreenLayoutLayer()
        {
        }

        /// <summary>
        /// Stores every argument as given; defaultChannel fills DefaultChannel, which has the same
        /// Layer type as the main Layer.
        /// </summary>
        public ScreenLayoutLayer(int id, Layer Layer, RenderProperties RenderProperties, LayerProfile LayerProfile, Trigger Trigger, TriggerActions TriggerAction, ScreenLayout ScreenLayout, Layer defaultChannel)
        {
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
