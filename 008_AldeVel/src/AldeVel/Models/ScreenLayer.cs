/*
 * Links a layer to a screen, with the render properties, layer profile, trigger and trigger action
 * used for that placement. All references except TriggerAction carry Changable or Updatable
 * markers.
 */
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class ScreenLayer : Base.Resource
    {
        [Changable]
        public Layer Layer { get; set; }

        [Changable]
        public Screen Screen { get; set; }

        [Updatable]
        public Common.RenderProperties RenderProperties { get; set; }

        [Changable]
        public LayerProfile LayerProfile { get; set; }

        [Changable]
        public Trigger Trigger { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public ScreenLayer()
        {
        }

        /// <summary>
        /// Sets only the Id, Layer and Screen. Render properties, profile and trigger stay null.
        /// </summary>
        public ScreenLayer(int id, Layer layer, Screen screen)
        {
            this.Id = id;
            this.Screen = screen;
            this.Layer = layer;
        }
    }
}
