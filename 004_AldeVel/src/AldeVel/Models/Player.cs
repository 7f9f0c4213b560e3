/*
 * Describes a connected player device with render properties, the screens linked to it, player
 * type and OS, a media server, a profile, a registration code and screenshot state.
 */
using AldeVel.Models.Base;
using System;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Profiles;
using System.Xml.Serialization;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class Player : ConnectedDevice {
        [Updatable]
        public RenderProperties RenderProperties { get; set; }
        [Updatable]
        public List<Screen> Screens { get; set; }
        public PlayerTypes PlayerType { get; set; }
        public string OS { get; set; }
        [Changable]
        public Service MediaServer { get; set; }
        [Changable]
        public PlayerProfile PlayerProfile  { get; set; }
        public string RegistrationCode { get; set; }
        public DateTimeOffset? ScreenshotCreatedDate { get; set; }
        public bool SimulatedScreenshot { get; set; }

        public Player() {
            Screens = new List<Screen>();
        }

        /// <summary>
        /// Unlike the parameterless constructor this leaves Screens null, so the list must be
        /// created before adding to it.
        /// </summary>
        public Player(int id) {
            Id = id;
        }
    }
}
