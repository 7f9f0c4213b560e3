/*
 * Declares a player with string and numeric identifiers, a last-seen time, start, stop with a
 * cleanup flag, event intake and a package stream.
 */
using System;
using System.IO;
using AldeVel.Models.Events;

namespace Valvavel.Contracts.Server
{
    public interface IPlayer
    {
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
