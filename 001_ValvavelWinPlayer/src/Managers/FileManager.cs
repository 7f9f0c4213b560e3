using log4net;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Utils;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Definitions;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

using System.Threading;
using Valvavel.WinPlayer.Events;

namespace Valvavel.WinPlayer.Managers
{
    public class FileManager
    {
        protected ILog log = WinPlayerLogManager.GetLogger(typeof(FileManager));

        private static FileManager _handler;

        public event JavascriptDownloadCallBackEvent DownloadProgress;

        private static MediaFile _currentDownloadingFile;

        // The downloads in progress: each is taken out when it ends or is cancelled.
        private static readonly ConcurrentDictionary<MediaFile, bool> _downloading = new ConcurrentDictionary<MediaFile, bool>();

        private readonly AsyncCallback cb = new AsyncCallback(EndAsyncCall);

        private readonly object deleteLaterLock = new object();

        private readonly HashSet<string> deleteLater = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private FileManager()
        {
        }

        public static FileManager Instance
        {
            get
            {
                if (_handler == null)
                {
                    _handler = new FileManager();
                }

                return _handler;
            }
        }

        internal bool CancelMediaDownload()
        {
            _downloading.Clear();

            return true;
        }


        internal bool CompareFileAndMediaCheckSum(string fileName, string mediaCheckSum)
        {
            var file = new MediaFile(fileName);
            var bRet = false;

            try
            {
                bRet = Valvavel.Utils.Tools.MD5Checksum.GetMD5HashFromFile(file.ResultFile.FullName).Equals(mediaCheckSum, StringComparison.Ordinal);
            }
            catch (FileNotFoundException ex)
            {
                log.Error("File was not found", ex);
            }
            catch (IOException ex)
            {
                log.Error("A File IO exception occurred", ex);
            }

            return bRet;
        }

        public Boolean DeleteMediaFile(string name)
        {
            try
            {
                var file = new MediaFile(name);

                if(_currentDownloadingFile != null && _currentDownloadingFile.ResultFile.Name == name)
                {
                    log.Info($"Cleanup script  or abort download was triggered. stop downloading and free resources for {name}");

                    _downloading.TryRemove(_currentDownloadingFile, out _);

                    return true;
                }


                if (file.ResultFile.Exists)
                {
                    log.Info($"Delete file {name}");
                    file.ResultFile.Delete();
                }

                if (file.ResultFile.Extension.Contains(".wgt"))
                {
                    log.Info($"File {name} is widget. Also delete widget folder is exists ");

                    var unpackedDirectory = new DirectoryInfo(
                        Path.Combine(file.ResultFile.DirectoryName,
                            file.ResultFile.Name.Substring(0, file.ResultFile.Name.LastIndexOf("."))
                            )
                        );

                    if (unpackedDirectory.Exists)
                    {
                        unpackedDirectory.Delete(true);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Boolean MediaFileExists(string name)
        {
            try
            {
                var file = new MediaFile(name);

                var fileExists = file.ResultFile.Exists;

                if (!fileExists || (!file.ResultFile.Extension.Equals(".wgt", StringComparison.OrdinalIgnoreCase) && !file.ResultFile.Extension.Equals(".wgtx", StringComparison.OrdinalIgnoreCase)))
                {
                    return fileExists;
                }

                var unpackedDirectory = new DirectoryInfo(
                    Path.Combine(file.ResultFile.DirectoryName,
                        file.ResultFile.Name.Substring(0, file.ResultFile.Name.LastIndexOf("."))
                        )
                    );

                if (!unpackedDirectory.Exists)
                {
                    return false;
                }

                if (!File.Exists(Path.Combine(unpackedDirectory.FullName,"unpack_success")))
                {
                    //The directory is there, just not unpacked. Delete and return false
                    unpackedDirectory.Delete(true);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
                return false;
            }
        }

        internal string MediaFileStatus(string fileName)
        {
            var file = new MediaFile(fileName);

            var fileTime = file.ResultFile.CreationTime.ToString("s", CultureInfo.InvariantCulture);

            return fileTime;
        }

        public long GetMediaFileSize(string name)
        {
            var file = new MediaFile(name);
            return file.ResultFile.Length;
        }

        public List<MediaFile> GetMediaFiles()
        {
            var dir = new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.MediaStorage);

            return dir.EnumerateFileSystemInfos().Select(a => new MediaFile(a)).ToList();
        }

        public bool DownloadMediaFile(string source, string destination, string sSize)
        {
            long fileSize = -1; //playlist should hold the expected filesize, but in soe cases it may not be there.

            if (!string.IsNullOrEmpty(sSize))
            {
                if (!long.TryParse(sSize, out fileSize))
                {
                    fileSize = -1;
                }
            }

            var file = new MediaFile(source, destination, fileSize);

            // The thread pool makes it easier to queue and abort threads
            ThreadPool.QueueUserWorkItem(DownloadFile, file);

            return true;
        }

        //This is not and event, but triggeres events. Make it easier for us to cancel jobs from player code.
        public void DownloadFile(object state)
        {
            //If method onlz takes the state as a parameter, it gets easier to use thread pool.
            //Thread pool make it easier to abort tasks.

            _currentDownloadingFile = state as MediaFile;
            var file = _currentDownloadingFile; //for easier refactoring

            var fResult = false;

            if (log.IsInfoEnabled)
            {
                log.Info(
                    $"Start downloading {file.Name} with size {file.TargetSize}");
            }

            _downloading[file] = true;

            if (file.Source == null || !file.Source.IsWellFormedOriginalString())
            {
                fResult = false;
            }
            else
            {
                //media files in https mode should pick the https files, well, if they are there.
                if (PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps)
                {
                    log.Debug("player is running in ssl mode. check download urls and modify if have to.");
                    //Assume it pop an exception on wrong format.
                    var uri = file.Source;
                    if (uri.Scheme.ToLower() == "http")
                    {
                        log.Info("change " + uri + " to use https");
                        var builder = new UriBuilder(uri);
                        builder.Scheme = "https";
                        builder.Port = 443;

                        fResult = DownloadFile(file, builder.Uri);
                    }
                }

                if (!fResult)
                {
                   fResult = DownloadFile(file, file.Source);
                }
            }

            DownloadStatus status = DownloadStatus.DONE;

            if (!_downloading.TryRemove(file, out _))
            {
                status = DownloadStatus.CANCELED;
            }
            else if (!fResult)
            {
                status = DownloadStatus.FAILED;
            }
            _currentDownloadingFile = null;

            //Call it one more time with the appropriate flag.
            if (DownloadProgress != null)
                DownloadProgress(new JavascriptDownloadCallBackEventArg(file.Name, 100, status));
        }

        internal bool UnpackWidget(string fileName)
        {

            // Local file
            var file = new MediaFile(fileName);
            if (!file.ResultFile.Exists)
            {
                log.Info("failed to extract widget. Can´t find file " + fileName );

                return false;
            }

            log.Info($"Extracting widget {fileName}");

            try
            {
                var unpackedDirectory = new DirectoryInfo(
                                            Path.Combine(file.ResultFile.DirectoryName, 
                                                file.ResultFile.Name.Substring(0, file.ResultFile.Name.LastIndexOf("."))
                                                ) 
                                            );
                if (!unpackedDirectory.Exists)
                {
                    unpackedDirectory.Create();
                }  

                System.IO.Compression.ZipFile.ExtractToDirectory(file.ResultFile.FullName, unpackedDirectory.FullName);
                //create an empty file that will tell file manager the widget was successfully unpacked and is availble
                System.IO.File.Create(unpackedDirectory.FullName + @"\unpack_success").Dispose();

                Files.AllowAllUsersAccess(unpackedDirectory);
                    
                return true;

            }
            catch (Exception ex)
            {
                log.Warn("Failed to extract widget " + fileName + " with error ", ex);

                return false;
            }
        }

        private bool DownloadFile(MediaFile file, Uri url)
        {
            string name = file.Name, resultFile = file.ResultFile.FullName;
            long fileLength = file.TargetSize;
            var downloaded = false;

            try
            {
                var startTime = DateTime.Now;

                var target = new FileInfo(resultFile);

                if (target.Exists)
                {
                    log.Info($"File {target.Name} already exists. Delete it");
                    try
                    {
                        target.Delete();
                        target.Refresh();
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Failed to delete file {target.Name}", ex);
                        return false;
                    }
                }

                // get the stream from the http url
                int bytesRead = 0;
                var request = (HttpWebRequest) WebRequest.Create(url);
                request.Method = "GET";
                request.UserAgent = PlayerConfiguration.Instance.UserAgent;

                var current = 0L;
                // Split the size in to 10 pieces and report status after each piece
                var fileBufferLength = 1024 * 1024L;

                if (fileLength > 0)
                {
                    // Make sure we dont send callbacks more often than 
                    // For small files split in 10 pieces
                    // For 500mb+ files split in 100 pieces
                    // In between, split in 20 pieces
                    var split = 10;
                    if (fileLength > 1024 * 1024 * 500)
                    {
                        split = 100;
                    }
                    else if (fileLength > 1024 * 1024 * 250)
                    {
                        split = 20;
                    }

                    fileBufferLength = Math.Max(fileLength / split, fileBufferLength);
                }

                var nextReport = fileBufferLength;


                byte[] buffer = new byte[2048];

                log.Debug("Buffer length = " + fileBufferLength.ToString());

                using (var response = request.GetResponse())
                using (var reader = new BinaryReader(response.GetResponseStream()))
                using (var output = target.OpenWrite())
                {
                    do
                    {
                        bytesRead = reader.Read(buffer, 0, buffer.Length);
                        current += bytesRead;

                        if (current >= nextReport)
                        {
                            if (fileLength > 0)
                            {
                                int percent = (int)((current * 100) / fileLength);
                                if (percent < 100)
                                {
                                    log.Info($"Downloaded {percent}% for {name}");

                                    if (DownloadProgress != null)
                                        DownloadProgress.BeginInvoke(
                                            new JavascriptDownloadCallBackEventArg(name, percent,
                                                DownloadStatus.DOWNLOADING), cb, null);
                                }
                            }
                            else if (fileLength < 0 && current >= nextReport)
                            {
                                log.Info($"Downloaded {current}bytes for {name}");
 
                                if (DownloadProgress != null)
                                    DownloadProgress.BeginInvoke(
                                        new JavascriptDownloadCallBackEventArg(name, current,
                                            DownloadStatus.DOWNLOADING), cb, null);
                            }

                            nextReport += fileBufferLength;
                        }
                        output.Write(buffer, 0, bytesRead);

                    } while (bytesRead > 0 && _downloading.ContainsKey(file));
                }

                target.Refresh();

                if (!target.Exists || (fileLength >= 0 && target.Length != fileLength) || !_downloading.ContainsKey(file))
                {
                    if (!_downloading.ContainsKey(file))
                    {
                        log.Info($"Download of file {name} has been aborted");
                    }
                    else
                    {
                        log.Warn($"Unknown error when downloading file {name}");
                    }

                    if (target.Exists)
                    {
                        target.Delete();
                    }
                }
                else
                {
                    downloaded = true;
                    log.Info($"File {new FileInfo(resultFile).Name} was downloaded sucessfully in {DateTime.Now.Subtract(startTime).TotalSeconds}s");
                }

            }
            catch (Exception ex)
            {
                log.Warn($"Failed to download file {name}", ex);
                downloaded = false;
            }

            return downloaded;
        }

        private static void EndAsyncCall(IAsyncResult ar)
        {
        }

        private bool MoveFile(string sourceFile, string destinationFile)
        {
            CleanFiles();
            
            //Validate source -> do nothing if the file does not exist.
            if (!new FileInfo(sourceFile).Exists)
            {
                return false;
            }

            log.Info($"Move file from {sourceFile} to {destinationFile}");

            var attempt = 0;
            var maxAttempts = 3;
            var completed = false;

            if (destinationFile.EndsWith(".msi"))
            {
                try
                {
                    var dest = sourceFile.Replace(".tmp", ".msi");

                    File.Move(sourceFile, dest);

                    //Validate if upgrade should be allowed. 
                    if (ValidateMsiForUpgrade(dest))
                    {
                        log.Info("Sending upgrade command to guardian service");
                        GuardianHandler.Instance.UpgradePlayer(new FileInfo(dest));
                    }

                    return true;
                }
                catch(Exception ex)
                {
                    log.Warn("Failed to prep msi file for upgrade. Upgrade will not continue", ex);
                }
            }

            while (!completed && attempt < maxAttempts)
            {
                try
                {
                    //Are we overwriting?
                    if (File.Exists(destinationFile))
                    {
                        //Does the backup file exist. Try to remove it
                        string backupFile = destinationFile + ".bck";
                        if (File.Exists(backupFile))
                        {
                            try
                            {
                                File.Delete(backupFile);
                            }
                            catch
                            {
                                //failed. Continue and see what happens. Since Replace when overwriting archives old file.
                                log.Warn("Failed to remove old backup file. Add files to clenaup and abort move");
                                QueueDeleteLater(backupFile);
                            }
                        }

                        File.Replace(sourceFile, destinationFile, backupFile, true);

                        completed = true;
                    }
                    else
                    {
                        File.Move(sourceFile, destinationFile);

                        completed = true;
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to move file " + sourceFile + " to " + destinationFile + " With error ", e);

                }

                // Failed
                if (!completed)
                {
                    log.Info("Failed to move file. Try again in 3 seconds");
                    Thread.Sleep(3000);
                    attempt++;
                }
            }
            return completed;
        }

        private bool ValidateMsiForUpgrade(string dest)
        {
            var msiUtil = new MSIUtils(new FileInfo(dest));
            var msiVersion = msiUtil.GetMsiBuildVersion();

            log.Debug("RunningDir=" + PlayerConfiguration.RunningDir.FullName);

            if (PlayerConfiguration.RunningDir.FullName.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\", StringComparison.OrdinalIgnoreCase))
            {
                //This is installed on the default 64 bit folder. Check that the msi is 64 bit. If not Do not allow upgrade
                log.Info("This installation is in default 64-bit folder. Downgrading to 32-bit player is not possible.");

                if (!msiUtil.Is64Bit)
                {
                    log.Warn("Requested upgrade is an downgrade to " + msiVersion + " which is a 32-bit version not supported when trying to install to default x64 program folder. Upgrade will abort.");
                    return false;
                }
            }

            log.Info("Player will be upgrade to version " + msiVersion);

            return true;
        }

        private void CleanFiles()
        {
            string[] items;
            lock (deleteLaterLock)
            {
                items = deleteLater.ToArray();
                deleteLater.Clear();
            }

            foreach (var item in items)
            {
                try
                {
                    if (File.Exists(item) && !item.ToLower().Contains(".msi"))
                    {
                        log.Debug("try to cleanup file " + item);
                        File.Delete(item);
                    }
                    else if(Directory.Exists(item))
                    {
                        Directory.Delete(item, true);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to cleanup " + item + " Try again later", e);
                    QueueDeleteLater(item);
                }
            }
        }

        private void QueueDeleteLater(string entry)
        {
            if (string.IsNullOrWhiteSpace(entry))
                return;

            lock (deleteLaterLock)
            {
                deleteLater.Add(entry);
            }
        }

        private void DeleteFileSystemInfo(FileSystemInfo fsi, bool keepRootFolder)
        {
            fsi.Attributes = FileAttributes.Normal;

            var di = fsi as DirectoryInfo;

            if (di != null)
            {
                foreach (FileSystemInfo dirInfo in di.GetFileSystemInfos())
                {
                    try
                    {
                        DeleteFileSystemInfo(dirInfo, false);
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                if (!keepRootFolder)
                {
                    fsi.Delete();
                }
            }
            catch
            {
            }
        }

        public bool MoveMediaFile(string source, string destination, long size)
        {
            if (_currentDownloadingFile != null && _currentDownloadingFile.Name == source)
            {
                log.Warn($"File {source} is not done downloading. Something has gone wrong. clear download for retry");

                _downloading.TryRemove(_currentDownloadingFile, out _);

                return false; //The file is not done. The task pool will abor it eventually.
            }

            //The file should be store in tmp and will be either single-document and moved to the media folder or zip
            // and there should happend an unpack and creation of a configuration file.
            var file = new MediaFile(source);

            var destinationFile = AddPath(destination);
            if (destinationFile == null)
            {
                log.Warn($"Destination {destination} is outside the media storage. Move aborted");
                return false;
            }

            return MoveFile(file.ResultFile.FullName, destinationFile);
        }

        public void CleanFolder(string folder)
        {
            CleanFiles();
            QueueDeleteLater(folder);
        }

        private string AddPath(string source)
        {
            return ResolveInside(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, source);
        }

        private static string ResolveInside(string baseFolder, string name)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            var full = Path.GetFullPath(Path.Combine(root, name));
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? full : null;
        }





        internal string ReadTextFromFile(string fileName)
        {
            var path = ResolveInside(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, fileName);
            if (path == null)
            {
                log.Warn("File " + fileName + " is outside the settings storage");
                return "";
            }

            var file = new FileInfo(path);

            if (file.Exists)
            {
                return File.ReadAllText(file.FullName);
            }
            else
            {
                return "";
            }
        }

        internal void WriteTextToFile(string fileName, string text)
        {
            try
            {
                string fullfile = ResolveInside(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage, fileName);

                if (fullfile == null)
                {
                    log.Warn("File " + fileName + " is outside the settings storage. Write aborted");
                    return;
                }

                log.Info("Write file " + fullfile + " with " + text.Length + " characters");

                if (File.Exists(fullfile))
                {
                    log.Debug("File " + fullfile + " exists. Remove first.");
                    File.Delete(fullfile);
                }

                File.WriteAllText(fullfile, text, Encoding.UTF8);

                log.Info("File " + fullfile + " written successfully");
            }
            catch (Exception e)
            {
                log.Warn("Failed to write file to disk", e);
            }
        }


        //For better plug and play
        internal void ClearPlayerCache()
        {
            //For better plug and play
            var arrFiles = Directory.GetFiles(PlayerConfiguration.Instance.PlayerSettings.SettingsStorage);
            foreach (var f in arrFiles)
            {
                log.Info("delete file " + f);
                try
                {
                    File.Delete(f);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to delete file " + f, ex);
                }
            }
        }
    }
}
