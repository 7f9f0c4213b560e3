/*
 * Declares a web entry contract that carries a source file, a retry time, identifiers, an
 * extension and a storage category, plus an Action enum. COPY and WAIT take implicit values 0 and
 * 1, so reordering them renumbers them.
 */
using System.IO;


using System;

namespace AldeVel.Server
{


    public enum Action
    {
        COPY, WAIT,

    }

    public interface IWebEntry
    {
        FileSystemInfo OrgFile { get; set; }
        DateTime RetryTime { get; set; }
        string Identifier { get; set; }
        string SiteIdentifier { get; set; }
        string Extension { get; set; }
        Services.MediaStorageCategories Category { get; }
        Action Action { get; }
        void Publish();
        void Stop();
    }
}
