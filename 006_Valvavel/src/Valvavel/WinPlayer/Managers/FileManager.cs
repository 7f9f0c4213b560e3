/*
 * Manages the player's media and settings files on disk through one shared instance: it lists,
 * sizes and deletes files in the media storage folder, downloads files over HTTP on thread-pool
 * threads, and moves or replaces files with retries. Downloads start in DownloadMediaFile, which
 * queues the work so the caller returns at once. DownloadFile then streams the response to the
 * MediaFile target and raises DownloadProgress with partial percentages or byte counts, then a
 * final DONE or FAILED event. MoveFile first retries deletions that earlier failures queued in
 * deleteLater. Paths for moves and for settings reads or writes are checked with IsInsideFolder so
 * they stay under the configured storage folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Valvavel.PlayerContracts.Commands;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Events;
using Valvavel.WinPlayer.Definitions;

namespace Valvavel.WinPlayer.Managers
{
    public class FileManager
    {
        /// <summary>
        /// Created lazily by Instance; the private constructor leaves Instance as the way to get an
        /// object.
        /// </summary>
        static FileManager _handler;

        /// <summary>
        /// Raised for each download: partial updates go out asynchronously through BeginInvoke, and
        /// the final DONE or FAILED update is invoked synchronously.
        /// </summary>
        public event JavascriptDownloadCallBackEvent DownloadProgress;
        protected log4net.ILog log = Valvavel.WinPlayer.Logger.WinPlayerLogManager.GetLogger(typeof(FileManager));

        /// <summary>
        /// Holds paths whose deletion failed; CleanFiles retries them at the start of each MoveFile
        /// and re-adds any that fail again.
        /// </summary>
        List<string> deleteLater = new List<string>();

        /// <summary>
        /// Completion callback passed to every BeginInvoke of DownloadProgress; EndAsyncCall does
        /// not read the IAsyncResult.
        /// </summary>
        private AsyncCallback cb = new AsyncCallback(EndAsyncCall);

        /// <summary>
        /// Default ctor
        /// </summary>
        FileManager()
        {
        }

        public static FileManager Instance
        {
            get
            {
                // Created on first access and reused for every later call.
                if (_handler == null)
                {
                    _handler = new FileManager();
                }
                return _handler;
            }
        }

        /// <summary>
        /// Delete a file from disk
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DeleteMediaFile(string name)
        {
            // A missing file still counts as success; only an exception while building the
            // MediaFile or deleting it yields false.
            try
            {
                var tmpFile = new MediaFile(name);
                if (tmpFile.ResultFile.Exists)
                    tmpFile.ResultFile.Delete();
                return true;
            }
            catch
            {
                return false;
            }
            
        }

        /// <summary>
        /// checks if a file is already available on the disk
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool MediaFileExists(string name)
        {
            var tmpFile = new MediaFile(name);
            return tmpFile.ResultFile.Exists;
        }

        public long GetMediaFileSize(string name)
        {
            var tmpFile = new MediaFile(name);
            // FileInfo.Length throws FileNotFoundException when the file is absent, so this method
            // throws for a file that does not exist.
            return tmpFile.ResultFile.Length;
        }

        public List<MediaFile> GetMediaFiles()
        {
            // Lists only the files and subfolders at the top level of MediaStorage and wraps each
            // entry in a MediaFile; a missing folder makes EnumerateFileSystemInfos throw
            // DirectoryNotFoundException.
            var hResult = new System.IO.DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.MediaStorage).EnumerateFileSystemInfos().Select(a => new MediaFile(a)).ToList();
            return hResult;
        }

        public bool DownloadMediaFile(string source, string destination, string sSize)
        {
            // -1 marks an unknown size. An empty, null or unparsable sSize such as "abc" keeps
            // that value; a failed TryParse sets nSize to 0, which is why it is reset to -1.
            long nSize = -1;
            if (!string.IsNullOrEmpty(sSize))
            {
                if (!long.TryParse(sSize, out nSize))
                {
                    nSize = -1;
                }
            }
            var FileToDownload = new MediaFile(source, destination, nSize);
            // The download runs on a thread-pool thread, so true here only means the work was
            // queued; the real outcome arrives through DownloadProgress.
            StartProcessFiles(FileToDownload);
            return true;
        }

        void StartProcessFiles(MediaFile entry)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessFiles), entry);

        }


        private void ProcessFiles(object state)
        {
            // The state object is the MediaFile queued by StartProcessFiles, the only caller.
            var tmpFile = state as MediaFile;
            DownloadFile(tmpFile);
        }

        public bool DownloadFile(MediaFile entryToDownload)
        {
            Boolean hResult = false;

            if (log.IsInfoEnabled)
            {
                log.Info("Start downloading " + entryToDownload.Name + " with size " + entryToDownload.TargetSize);
            }

            

            // A malformed Source skips both download attempts and falls through to the FAILED
            // event.
            bool bUrlValid = entryToDownload.Source.IsWellFormedOriginalString();
            if (!bUrlValid)
            {
                // error url not valid
                hResult = false;
            }else
            {

                if (PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps)
                {
                    log.Debug("player is running in ssl mode. check download urls and modify if have to.");
                    var url = entryToDownload.Source;
                    if (url.Scheme.ToLower() == "http")
                    {
                        log.Info("change " + url + " to use https");
                        UriBuilder urlb = new UriBuilder(url);
                        urlb.Scheme = "https";
                        urlb.Port = 443;
                        hResult = DownloadFile(entryToDownload.Name, urlb.Uri, entryToDownload.TargetSize, entryToDownload.ResultFile.FullName);
                    }
                }

                if (!hResult)
                {
                    hResult = DownloadFile(entryToDownload.Name, entryToDownload.Source, entryToDownload.TargetSize, entryToDownload.ResultFile.FullName);
                }
            }


            
            // When a handler is attached, the final event reports 100 with DONE or FAILED and runs
            // synchronously on the download thread, unlike the BeginInvoke progress updates.
            if (DownloadProgress != null)
            {
                if (hResult)
                {
                    DownloadProgress(new JavascriptDownloadCallBackEventArg(entryToDownload.Name, 100, DownloadStauts.DONE));
                }else
                {
                    DownloadProgress(new JavascriptDownloadCallBackEventArg(entryToDownload.Name, 100, DownloadStauts.FAILED));
                }
            }
            return hResult;
        }


        /// <summary>
        /// Deletes any existing file, then streams url into resultFile in 2 KB reads. Returns true
        /// only when the stream finishes and, for a known fileLength, the file on disk has exactly
        /// that many bytes. Any exception, including HTTP errors from GetResponse, is logged and
        /// gives false, and a partly written file stays on disk.
        /// </summary>
        bool DownloadFile(string name, Uri url, long fileLength, string resultFile)
        {
            bool hResult = false;
            try
            {

                DateTime nStart = DateTime.Now;
                FileInfo fi = new FileInfo(resultFile);
                // If the old file cannot be deleted the download is not attempted, so a locked
                // target yields false.
                if (fi.Exists)
                {
                    log.Info("File " + fi.Name + " already exists. Delete it");
                    try
                    {
                        fi.Delete();
                        fi.Refresh();
                    }
                    catch (Exception e)
                    {
                        log.Warn("Failed to delete file " + fi.Name, e);
                        return false;
                    }
                }

                int byteCount = 0;
                HttpWebRequest hHttpWebRequest = null;
                hHttpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url); //Http

                hHttpWebRequest.Method = "GET";
                hHttpWebRequest.UserAgent = PlayerConfiguration.Instance.UserAgent;

                long nStream = 0;
                // Progress step in bytes, 1 MiB by default. For a known size the step is the
                // larger of 1 MiB and size/10, or size/20 above 250 MiB, or size/100 above 500
                // MiB. A 300 MiB file gets 15 MiB steps, about one report per 5%; a 5 MiB file
                // stays at 1 MiB.
                long BufferLength = 1048576;
                if (fileLength > 0)
                {
                    int bufferDivider = 10;
                    if (fileLength > (500 * 1024 * 1024))
                    {
                        bufferDivider = 100;

                    }else 
                    {
                        if (fileLength > (250 * 1024 * 1024))
                        {
                            bufferDivider = 20;
                        }
                    }
                    BufferLength = Math.Max(fileLength / bufferDivider, BufferLength);
                }
                // Byte count at which the next progress report is due; it moves on by BufferLength
                // after each report.
                long nNext2 = BufferLength; 
                var fileBuffer = new Byte[2 * 1024]; //2 KB
                log.Debug("Buffer length = " + BufferLength);
                using (WebResponse hHttpWebResponse = hHttpWebRequest.GetResponse())
                using (BinaryReader reader = new BinaryReader(hHttpWebResponse.GetResponseStream()))
                using (var myFS = fi.OpenWrite())
                {
                    do
                    {

                        // Read returns 0 at the end of the stream, which ends the loop; the last
                        // Write then writes nothing.
                        byteCount = reader.Read(fileBuffer, 0, fileBuffer.Length);
                        nStream += byteCount;

                        // One report per crossing: with 1 MiB steps, reaching 1,050,000 bytes
                        // reports once and moves the threshold to 2 MiB.
                        if (nStream >= nNext2)
                        {

                            if (fileLength > 0)
                            {
                                int nPercent;

                                // For a fileLength of 10,000,000 and an nStream of 3,145,728 this
                                // gives 31. Values of 100 or more are not reported here and are
                                // left to the final DONE event.
                                nPercent = (int)(nStream * 100 / fileLength);

                                if (nPercent < 100)
                                {
                                    log.Info("Downloaded " + nPercent + "% for " + name);
                                    if (DownloadProgress != null)
                                    {
                                        DownloadProgress.BeginInvoke(new JavascriptDownloadCallBackEventArg(name, nPercent, DownloadStauts.DOWNLOADING), cb, null);
                                    }

                                }

                            }
                            else if (fileLength < 0 && nStream >= nNext2)
                            {
                                // An unknown size (-1) reports the running byte count instead of a
                                // percentage; a fileLength of exactly 0 matches neither branch and
                                // sends no progress.
                                log.Info("Downloaded " + nStream + "bytes for " + name);
                                //report bytes to browser;
                                if (DownloadProgress != null)
                                {
                                    DownloadProgress.BeginInvoke(new JavascriptDownloadCallBackEventArg(name, nStream, DownloadStauts.DOWNLOADING), cb, null);
                                }

                            }

                            nNext2 += BufferLength;

                        }
                        myFS.Write(fileBuffer, 0, byteCount);
                    } while (byteCount > 0);
                    myFS.Flush();
                    myFS.Dispose();
                    hResult = true;
                }



                fi.Refresh();
                // With a known size, a byte count that differs from fileLength, such as after a
                // truncated transfer, turns the result into false.
                if (fi.Exists && (fileLength < 0 || fi.Length == fileLength))
                {

                    if (hResult)
                    {
                        log.Info("File " + new FileInfo(resultFile).Name + " was downloaded sucessfully in " + DateTime.Now.Subtract(nStart).TotalSeconds + "s");
                    }
                    else
                    {
                        log.Warn("Failed to move file from temp to " + new FileInfo(resultFile).Name);

                    }
                }
                else
                {
                    log.Warn("Failed to download file " + name);
                    hResult = false;
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to download file " + name, e);
                hResult = false;
            }
            return hResult;
        }

        static void EndAsyncCall(IAsyncResult ar)
        {

        }

        bool MoveFile(string sourceFile, string destinationFile)
        {
            // Retries deletions left over from earlier failed moves before this move starts.
            CleanFiles();
            FileInfo sourceInfo = new FileInfo(sourceFile);
            if (!sourceInfo.Exists)
                return false;
            log.Info("Move file from " + sourceFile + " to " + destinationFile);
            int retryCount = 0;
            int maxRetries = 3;
            bool hResult = false;
            // An .msi destination is treated as a player upgrade: the source is renamed from .tmp
            // to .msi in its own folder and passed to the guardian service instead of being moved.
            // Without a running guardian the method returns false. If the rename or the upgrade
            // call throws, control falls through to the normal move below.
            if (destinationFile.EndsWith(".msi"))
            {
                string destination;
                try
                {
                    destination = sourceFile.Replace(".tmp", ".msi");
                    File.Move(sourceFile, destination);
                    log.Info("Sending upgrade command to guardian service");
                    if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                    {
                        GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UpgradePlayer("",
                            new FileInfo(destination));
                    }
                    else
                    {
                        log.Warn("Failed to upgrade player. Guardian is not running");
                        return false;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    log.Warn("Failed to prep msi file for upgrade. Upgrade will not continue", e);
                }
            }
            // Makes up to three attempts and pauses 3 seconds after each failure, so a file that
            // stays locked costs about 9 seconds before false is returned.
            while (!hResult && retryCount < maxRetries)
            {
                try
                {
                    // An existing destination is swapped with File.Replace, which keeps its old
                    // content as destination.bck. Any older .bck is deleted first; if that
                    // deletion fails, the file is queued in deleteLater and Replace is still
                    // attempted.
                    if (File.Exists(destinationFile))
                    {
                        var destinationBck = destinationFile + ".bck";

                        if (File.Exists(destinationBck))
                        {
                            try
                            {
                                File.Delete(destinationBck);
                            }
                            catch
                            {
                                log.Warn("Failed to remove old backup file. Add files to clenaup and abort move");
                                deleteLater.Add(destinationBck);
                            }
                        }

                        // With ignoreMetadataErrors set to true, the replace goes ahead even when
                        // attributes or ACLs cannot be merged onto the new file.
                        File.Replace(sourceFile, destinationFile, destinationBck, true);
                        hResult = true;
                    }
                    else
                    {
                        File.Move(sourceFile, destinationFile);
                        hResult = true;
                    }
                    return hResult;
                }
                catch (Exception e)
                {

                    log.Warn(
                        "Failed to move file " + sourceFile + " to " + destinationFile + " With error ",
                        e);
                }


                //Try again after short rest
                if (!hResult)
                {
                    log.Info("Failed to move file. Try again in 3 seconds");
                    Thread.Sleep(3000);
                }
                retryCount++;
            }

            return hResult;
        }

        void CleanFiles()
        {
            // The list is copied and cleared before the loop, so failures can be re-added during
            // the loop without changing the collection being enumerated.
            string[] fileNames = deleteLater.ToArray();
            deleteLater.Clear();
	        foreach (string fileName in fileNames)
            {
                try
                {
                    // Paths that contain ".msi" anywhere are dropped from the list without being
                    // deleted.
                    if (File.Exists(fileName) && !fileName.ToLower().Contains(".msi"))
                    {
                        log.Debug("try to cleanup file " + fileName);
                        File.Delete(fileName);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to cleanup file " + fileName + " Try again later", e);
                    deleteLater.Add(fileName);
                }
            }
        }

        public bool MoveMediaFile(string source, string destination, long size)
        {
            // The source is resolved through MediaFile, so the file moved is its ResultFile, not
            // the raw string.
            var SourceFile = new MediaFile(source);

            bool hResult = false;
        

            // Relative names are placed under MediaStorage, and the result is then checked so that
            // a name such as ..\x.mp4 cannot leave the folder.
            var destinationFile = AddPath(destination);
            if (!IsInsideFolder(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, destinationFile))
            {
                log.Warn("Destination " + destination + " is outside the media storage. Move aborted");
                return false;
            }

            hResult = MoveFile(SourceFile.ResultFile.FullName, destinationFile);
            return hResult;
        }

        private string AddPath(string source)
        {
            // Containment is a plain substring test, so a path that already mentions MediaStorage
            // is used unchanged. Path.Combine returns source itself when it is rooted, and
            // IsInsideFolder then rejects it if it lies outside the folder.
            if (!source.Contains(PlayerConfiguration.Instance.PlayerSettings.MediaStorage))
                return Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, source);
            return source;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                // The root gets exactly one trailing separator, so a sibling such as
                // C:\media2\a.mp4 does not pass for the base C:\media; an empty base means the
                // current directory.
                var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath resolves .. segments before the comparison, and the comparison
                // ignores case; invalid paths throw and count as outside.
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        void Run()
        {
  
        }

        /// <summary>
        /// Returns null both for a name outside SettingsStorage and for a missing file; read errors
        /// on an existing file are not caught here.
        /// </summary>
        internal string ReadTextFromFile(string fileName)
        {

            var sourcePath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, fileName);
            if (!IsInsideFolder(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, sourcePath))
            {
                log.Warn("File " + fileName + " is outside the settings storage");
                return null;
            }
            FileInfo hFileInfo = new FileInfo(sourcePath);
            if (hFileInfo.Exists)
            {
                string hOut = System.IO.File.ReadAllText(hFileInfo.FullName);
                return hOut;
            }
            return null;
        }

        /// <summary>
        /// Replaces the file under SettingsStorage with text in UTF-8 by deleting it and writing it
        /// again. Any failure, including a null text at the log call, is logged and swallowed, so
        /// callers get no signal.
        /// </summary>
        internal void WriteTextToFile(string fileName, string text)
        {

            try
            {
                var destiNation = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage,
                    fileName);
                if (!IsInsideFolder(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, destiNation))
                {
                    log.Warn("File " + fileName + " is outside the settings storage. Write aborted");
                    return;
                }
                log.Info("Write file " + destiNation + " with " + text.Length + " characters");
                if (File.Exists(destiNation))
                {
                    log.Debug("File " + destiNation + " exists. Remove first.");
                    File.Delete(destiNation);

                }
                File.WriteAllText(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, fileName),
                    text, Encoding.UTF8);
                log.Info("File " + destiNation + " written successfully");
            }
            catch (Exception e)
            {
                log.Warn("Failed to write file to disk", e);
            }
        }
    }
}
