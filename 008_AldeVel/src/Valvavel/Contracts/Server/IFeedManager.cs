/*
 * Registers feeds by identifier and URL with a refresh interval, unregisters them, and signals
 * changes.
 */
using System;
using System.IO;

namespace Valvavel.Contracts.Server
{
    public interface IFeedManager
    {
        void TriggerFeedChanged(Uri url);
        void RegisterFeed(string identifier, Uri url, FileInfo destinationFile, TimeSpan refreshInterval, bool wait = true);
        void UnregisterFeed(string identifier, Uri url);
    }
}
