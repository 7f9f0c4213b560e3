/*
 * Feed registry contract: feeds register by identifier and URL with a destination file and refresh
 * interval, and can be triggered by URL.
 */
using AldeVel.Models.Feeds;
using System;
using System.IO;

namespace Valvavel.Contracts.Server {
    public interface IFeedManager {
        void TriggerFeedChanged(Uri url);
        /// <summary>
        /// wait defaults to true when omitted.
        /// </summary>
        void RegisterFeed(string identifier, Uri url, FileInfo destinationFile, TimeSpan refreshInterval, bool wait = true);
        void UnregisterFeed(string identifier, Uri url);
    }
}
