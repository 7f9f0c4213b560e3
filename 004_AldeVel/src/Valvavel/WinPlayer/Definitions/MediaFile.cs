/*
 * Describes one file or folder in the player's media storage. It is serialized as isDir, name and
 * size for data contracts, and ScriptIgnore keeps the other properties out of JavaScriptSerializer
 * output. Setting Name resolves a FileInfo under the configured media storage, and Size,
 * ResultFile and Delete all work through that object.
 */
using log4net;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace Valvavel.WinPlayer.Definitions
{
    [DataContract]
    public class MediaFile
    {
        private ILog log = LogManager.GetLogger(typeof(MediaFile));

        private String _name;
        private String _destination;
        private Uri _source;

        private long _targetSize;
        private FileInfo _file;

        private bool _isDirectory;
        
        public MediaFile()
        {
        }

        public MediaFile(String name) 
        {
            this.Name = name;
        }

        /// <summary>
        /// Only the name and kind are taken; the path is rebuilt under media storage rather than
        /// taken from the info's own folder.
        /// </summary>
        public MediaFile(FileSystemInfo fileSystemInfo)
        {
            Name = fileSystemInfo.Name;
            _isDirectory = fileSystemInfo is DirectoryInfo;
        }

        public MediaFile(String source, String name, long targetSize)
        {
            _targetSize = targetSize;
            Name = name;

            try
            {
                // A relative or malformed source string also throws here and is swallowed, which
                // leaves Source null.
                _source = new Uri(source);
            }
            catch { } //Passing null home dir for local cache)
        }


        [DataMember(Name = "isDir")]
        public bool IsDirectory
        {
            set
            {
                _isDirectory = value;
            }
            get
            {
                return _isDirectory;
            }
        }

        
        [ScriptIgnore]
        public Uri Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }


        [DataMember(Name = "name")]
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // PlayerConfiguration.Instance.PlayerSettings must be loaded before any name is
                // set.
                _file = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, value));
                // Reading Exists makes FileInfo load and cache the file's state now; Size and
                // Delete later see that snapshot.
                _ = _file.Exists;
            }
        }

        [DataMember(Name = "size")]
        public long Size {
            get
            {
                // Folders report 0. For files, Length comes from the cached state, so a file that
                // didn't exist when it was named throws FileNotFoundException here.
                if (_isDirectory)
                    return 0;
                else
                    return _file.Length;
            }
            // The setter lets size deserialize, but the value is always recomputed from the file.
            set
            { /* Ignore */ }
        }
        
        [ScriptIgnore]
        public long TargetSize
        {
            get
            {
                return this._targetSize;
            }
        }

        [ScriptIgnore]
        public FileInfo ResultFile
        {
            get
            {
                return this._file;
            }
        }

        [ScriptIgnore]
        public bool IsUpgradeFile
        {
            get
            {
                return Name.Equals("upgrade.msi", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public bool Delete()
        {
            try
            {
                // Refreshes the cached state first; a missing file counts as deleted and returns
                // true; false means Delete threw.
                _file.Refresh();
                if(_file.Exists)
                {
                    _file.Delete();
                }
                return true;
            }
            catch(Exception e)
            {
                log.Warn("Failed to delete file " + _file.FullName, e);
            }
            return false;
        }

    }
}
