/*
 * Keeps one VlcLayer per layer name in a concurrent dictionary and sends prepare, play, pause,
 * stop and remove commands to the matching layer; each command is a dynamic object with a layer
 * member. A play command that arrives before its layer exists is only recorded, and the next
 * successful PrepareVideo for that layer uses up the record and starts playback. When the player
 * configuration enables it, the constructor reads option lines once from the vlcrc file. Every
 * layer created later gets that same list. Most commands catch and log their errors instead of
 * throwing them.
 */
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Valvavel.WinPlayer.Vlc
{
    public class VlcPlayer
    {
        private ILog log = LogManager.GetLogger(typeof(VlcPlayer));

        private Form _form;
        ReaderWriterLockSlim videosListLock = new ReaderWriterLockSlim();
        private ConcurrentDictionary<string, VlcLayer> videos = new ConcurrentDictionary<string, VlcLayer>();
        /// <summary>
        /// Names of layers whose play request came before the layer existed; only the key's
        /// presence matters, and the bool value is never read.
        /// </summary>
        private ConcurrentDictionary<string, bool> playEvents = new ConcurrentDictionary<string, bool>();
        DirectoryInfo _vlcFolder = null;
        /// <summary>
        /// The one list instance is handed to every VlcLayer. It is filled only in the constructor,
        /// so every layer sees it complete.
        /// </summary>
        List<string> _vlcSettings = new List<string>();

        public VlcPlayer(MainForm form, DirectoryInfo vlcFolder)
        {
            _form = form;
            _vlcFolder = vlcFolder;
            if (Valvavel.PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.useVLCSettings)
            {
                GetVlcSettings();
            }
        }

        /// <summary>
        /// Reads ApplicationData\vlc\vlcrc and keeps every non-empty line that does not start with
        /// '#' or '['. For example, "[core]", "# note" and "" are skipped, while "key=value" is
        /// kept as written. A missing folder or file leaves the list empty, and an exception is
        /// logged as a warning.
        /// </summary>
        private void GetVlcSettings()
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (Directory.Exists(folder))
                {
                    folder = Path.Combine(folder, "vlc");
                    if (Directory.Exists(folder))
                    {
                        folder = Path.Combine(folder, "vlcrc");
                        if (File.Exists(folder))
                        {
                            string[] lines = File.ReadAllLines(folder);
                            foreach (string line in lines)
                            {
                                // Lines are not trimmed, so an indented "#" line is kept.
                                if (!line.StartsWith("#") && line.Length > 0 && !line.StartsWith("["))
                                {
                                    _vlcSettings.Add(line);
                                    log.Debug("Add VLC setting: " + line);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to parse vlcrc file with error ", ex);
            }
        }

        /// <summary>
        /// Returns true only when the layer already exists and Play was called. Otherwise the
        /// request is stored and false is returned, so false does not mean the request was lost.
        /// TryAdd keeps an existing flag, so several early plays for one layer collapse into one.
        /// </summary>
        public bool PlayVideo(dynamic dataObject)
        {
            string layer = dataObject.layer;
            VlcLayer control = null;
            try
            {
                if (videos.TryGetValue(layer, out control))
                {
                    this.log.Debug("Found controler for layer " + layer + ". Starting paused video");
                    control.Play();
                    return true;
                }
                playEvents.TryAdd(layer, true);
            }
            catch (Exception ex)
            {
                this.log.Warn("Failed to execute playVideo", ex);
            }
            return false;
        }

        /// <summary>
        /// After stopping, a layer that reports NoVideo is dropped from the dictionary, so a later
        /// PlayVideo for that name is deferred until it is prepared again. An unknown layer still
        /// returns true.
        /// </summary>
        internal bool StopVideo(dynamic dataObject)
        {
            string layer = dataObject.layer;
            VlcLayer control = null;
            try
            {
                if (videos.TryGetValue(layer, out control))
                {
                    this.log.Debug("Found controler for layer " + layer + " Stopping playback");
                    control.Stop();
                    if (control.NoVideo)
                    {
                        this.log.Debug("No waiting video for controler on layer " + layer + ". Removing video layer");
                        if (videos.TryRemove(layer, out control))
                        {
                            this.log.Debug("Removed video Layer");
                        }
                        else
                        {
                            this.log.Warn("Failed to remove video layer " + layer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.Warn("Failed to execute stopVideo", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Always returns true, even for an unknown layer or after a logged exception.
        /// </summary>
        internal bool PauseVideo(dynamic dataObject)
        {
            string layer = dataObject.layer;
            VlcLayer control = null;
            try
            {
                if (videos.TryGetValue(layer, out control))
                {
                    this.log.Debug("Pause video");
                    control.Pause();
                }
            }
            catch (Exception ex)
            {
                this.log.Warn("Failed to execute PauseVideo", ex);
            }
            return true;
        }

        /// <summary>
        /// Creates and registers the layer on first use, then queues the video with AddVideo.
        /// Returns false when AddVideo refuses it or an exception occurs.
        /// </summary>
        internal bool PrepareVideo(dynamic dataObject)
        {
            string layer = dataObject.layer;
            log.Debug("video=" + JsonConvert.SerializeObject(dataObject));
            VlcLayer control = null;
            try
            {
                if (!videos.TryGetValue(layer, out control))
                {
                    control = new VlcLayer(dataObject, this._form, _vlcFolder, _vlcSettings);
                    if (videos.TryAdd(layer, control))
                    {
                        this.log.Debug("Added prepp video");
                    }
                    else
                    {
                        this.log.Debug("Failed to add prepVideo don´t do anything it should be ok");
                        control.Remove();
                        videos.TryGetValue(layer, out control);
                    }
                }

                if (control != null)
                {
                    if (control.AddVideo(dataObject))
                    {
                        // Removing the pending flag here lets a PlayVideo sent before PrepareVideo
                        // still start playback, and it makes that deferred play fire only once.
                        if (playEvents.TryRemove(layer, out var play))
                            control.Play();
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                this.log.Warn("Failed to execute stopVideo", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Pending play flags are not cleared, so a deferred play can still start a layer that is
        /// prepared later. There is no exception handling, so a failing Remove stops the loop
        /// before Clear runs.
        /// </summary>
        internal void StopAll()
        {
            foreach (var item in videos.Values)
            {
                item.Remove();
            }
            videos.Clear();
        }

        /// <summary>
        /// The layer leaves the dictionary before Remove runs, so other commands can no longer
        /// reach it. An unknown layer returns true.
        /// </summary>
        internal bool StopVideoLayer(dynamic dataObject)
        {
            string layer = dataObject.layer;
            VlcLayer control = null;
            try
            {
                if (videos.TryRemove(layer, out control))
                {
                    control.Remove();
                }
            }
            catch (Exception ex)
            {
                this.log.Warn("Failed to execute stopVideo", ex);
                return false;
            }
            return true;
        }
    }
}
