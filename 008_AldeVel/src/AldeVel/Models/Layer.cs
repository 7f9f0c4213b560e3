/*
 * Describes a layer as a group resource: its profile, media and direct media, screen layouts,
 * render properties, trigger and trigger action, a global flag, a parent layer, settings and
 * bookings. Both constructors start ScreenLayouts as an empty list. Bookings and every reference
 * property stay null until they are assigned.
 */
using System.Collections.Generic;
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class Layer :  Base.GroupResource
    {
        [Changable]
        public LayerProfile LayerProfile { get; set; }

        public Media Media { get; set; }

        public List<ScreenLayout> ScreenLayouts { get; set; }

        [Updatable]
        public Common.RenderProperties RenderProperties { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public Trigger Trigger { get; set; }

        public bool IsGlobal { get; set; }

        public Layer Parent { get; set; }

        public Media DirectMedia { get; set; }

        public Settings.BaseSettings Settings { get; set; }

        public List<Booking> Bookings { get; set; }

        public Layer()
            :base()
        {
            ScreenLayouts = new List<ScreenLayout>();
        }

        /// <summary>
        /// Sets only the Id, and builds the same empty ScreenLayouts list as the parameterless
        /// constructor.
        /// </summary>
        public Layer(int id)
            : base()
        {
            Id = id;
            ScreenLayouts = new List<ScreenLayout>();

        }
    }
}
