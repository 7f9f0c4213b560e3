/*
 * Declares a server role that extends IRole with a way to restart authentication, look up players
 * by numeric id or string identifier, and fetch segmented playlists.
 */
using System;
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Playlist;

namespace Valvavel.Contracts.Server
{

    public interface IServerRole : IRole
    {
        void RestartAuthenticationManager();
        Player GetPlayer(int id, bool fullExpand);
        Player GetPlayer(string identifier, bool fullExpand);
        /// <summary>
        /// Has the same parameters as IServerConnection.GetSegmentedPlaylist: a player identifier,
        /// a start and end time, and an optional extra string.
        /// </summary>
        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset startTime, DateTimeOffset endTime, string extra = null);
    }
}
