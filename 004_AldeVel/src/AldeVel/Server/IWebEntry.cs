/*
 * Contract for a publishable, stoppable entry tied to a source file and a media storage category.
 */
using System;
using System.IO;
using AldeVel.Services;

namespace AldeVel.Server
{
    public interface IWebEntry
    {
        FileSystemInfo OrgFile { get; set; }
        DateTime RetryTime { get; set; }
        string Identifier { get; set; }
        string SiteIdentifier { get; set; }
        string Extension { get; set; }
        MediaStorageCategories Category { get; }
        /// <summary>
        /// Inside this namespace Action is the local COPY/WAIT enum, not System.Action.
        /// </summary>
        Action Action { get; }

        void Publish();
        void Stop();
    }
}
