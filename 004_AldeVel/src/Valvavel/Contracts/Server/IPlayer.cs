/*
 * Contract for a player with a string identifier and an int id, start and stop calls, event
 * intake, an activity check and a package stream.
 */
using AldeVel.Models.Events;
using System;
using System.IO;

namespace Valvavel.Contracts.Server {
    public interface IPlayer {
        string Identifier { get; }
        int Id { get; }

        void Start();
        void Stop(bool cleanup);
        DateTime LastSeen { get; set; }
        void AddNewEvent(PlayerEvent playerEvent);
        bool IsActive();
        Stream GetPlayerPackage();
        void CheckPlaylistReady();
    }
}
