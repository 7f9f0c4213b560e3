/*
 * Records a screenshot's name and creation time for the Player it belongs to.
 */
using System;
using AldeVel.Models.Base;

namespace AldeVel.Models {
    public class Screenshot : Entity {
        public Player Player { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreateDate { get; set; } 

        public Screenshot() { }

        public Screenshot(int id) {
            Id = id;
        }
    }
}
