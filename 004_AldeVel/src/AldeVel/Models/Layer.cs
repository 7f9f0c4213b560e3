/*
 * Models a layer with a profile, media, render properties, a trigger and action, settings and an
 * optional parent layer. The constructors create only ScreenLayouts, so Bookings and the other
 * references start null.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class Layer : GroupResource {
        [Changable]
        public LayerProfile LayerProfile { get; set; }
        public Media Media { get; set; }
        public List<ScreenLayout> ScreenLayouts { get; set; }
        [Updatable]
        public RenderProperties RenderProperties { get; set; }
        public TriggerActions TriggerAction { get; set; }
        public Trigger Trigger { get; set; }
        public bool IsGlobal { get; set; }
        public Layer Parent { get; set; }
        public Media DirectMedia { get; set; }
        public BaseSettings Settings { get; set; }
        /// <summary>
        /// Together with Booking.Layers this forms a two-way link, so any recursive walk of these
        /// objects must stop on ones already visited.
        /// </summary>
        public List<Booking> Bookings { get; set; }

        public Layer() {
            ScreenLayouts = new List<ScreenLayout>();
        }

        public Layer(int id) {
            Id = id;
            ScreenLayouts = new List<ScreenLayout>();
        }

    }
}
