/*
 * Controls one UrlLayer per layer id, taken from the layer field of each dynamic command object.
 * PrepareUrl creates and registers a layer and queues a URL on it. PlayUrl, Pauseurl and StopUrl
 * act on a layer that is already registered. A play that arrives before its layer exists is
 * remembered in playEvents, and the next PrepareUrl for that layer starts playback. StopUrl drops
 * a layer once it has no queued URL, while StopUrlLayer and StopAll remove layers unconditionally.
 */
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Web;

namespace Valvavel.WinPlayer.Url
{
    public class UrlPlayer
    {
        private MainForm _form;

        private ILog log = log4net.LogManager.GetLogger(typeof(UrlPlayer));

        public UrlPlayer(MainForm form)
        {
            _form = form;
        }

        /// <summary>
        /// Registered layers keyed by layer id. They are shared by all command methods, which may
        /// run concurrently.
        /// </summary>
        private ConcurrentDictionary<string, UrlLayer> browsers = new ConcurrentDictionary<string, UrlLayer>();

        private System.Threading.ReaderWriterLockSlim urlListLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Layer ids that received a play before any layer was registered for them. The bool value
        /// is never read; only whether the key is present matters.
        /// </summary>
        private ConcurrentDictionary<string, bool> playEvents = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Returns true only when a layer was found and Play was called. If no layer exists yet, a
        /// pending flag is stored and false is returned, and a later PrepareUrl consumes that flag
        /// and plays. The second lookup covers a PrepareUrl that registered the layer between the
        /// first check and the TryAdd: whichever side removes the flag first is the one that calls
        /// Play.
        /// </summary>
        public bool PlayUrl(dynamic dataObject)
        {
            string layerId = dataObject.layer;
            UrlLayer player = null;
            try
            {
                if (browsers.TryGetValue(layerId, out player))
                {
                    log.Debug($"Found controler for layer {layerId}. Starting url");
                    player.Play();
                    return true;
                }
                playEvents.TryAdd(layerId, true);
                bool pending;
                if (browsers.TryGetValue(layerId, out player) && playEvents.TryRemove(layerId, out pending))
                {
                    player.Play();
                    return true;
                }
            }
            catch(Exception ex)
            {
                log.Warn("Failed to execute play url",ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true whether or not the layer exists, and false only when Stop or the removal
        /// throws.
        /// </summary>
        internal bool StopUrl(dynamic dataObject)
        {
            string layerId = dataObject.layer;
            UrlLayer player = null;
            try
            {
                if (browsers.TryGetValue(layerId, out player))
                {
                    log.Debug($"Found controler for layer {layerId} Stopping playback");
                    player.Stop();
                    // The layer stays registered while it still has a queued URL. It is removed
                    // only once nothing is waiting.
                    if (player.NoUrl)
                    {
                        log.Debug($"No waiting url for controler on layer {layerId}. Removing url layer");
                        if (browsers.TryRemove(layerId, out player))
                        {
                            log.Debug($"Removed url Layer");
                        }
                        else
                        {
                            log.Warn($"Failed to remove video layer { layerId}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to execute stopVideo", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns true. A missing layer is ignored, and an exception is only logged.
        /// </summary>
        internal bool Pauseurl(dynamic dataObject)
        {
            string layerId = dataObject.layer;
            UrlLayer player = null;
            try
            {
                if (browsers.TryGetValue(layerId, out player))
                {
                    log.Debug($"Pause video");
                    player.Pause();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to execute PauseVideo", ex);
            }
            return true;
        }

        /// <summary>
        /// Reuses the registered layer for this id or registers a new one. It then queues the
        /// command's URL on it, starts playback if a play was already pending, and reports the id
        /// returned by AddUrl to the main browser.
        /// </summary>
        internal bool PrepareUrl(dynamic dataObject)
        {
            string layerId = dataObject.layer;
            log.Debug($"url={JsonConvert.SerializeObject(dataObject)}");
            UrlLayer player = null;
            try
            {
                if (!browsers.TryGetValue(layerId, out player))
                {
                    player = new UrlLayer(dataObject, _form);
                    // TryAdd can lose a race with another prepare for the same layer; the locally
                    // built player is then removed and the registered one gets the url.
                    if (browsers.TryAdd(layerId, player))
                    {
                        log.Debug("Added prepp url");
                    }
                    else
                    {
                        log.Debug("Failed to add prepUrl don´t do anything it should be ok");
                        player.Remove();
                        // If the winning entry has already been removed again, player is null and
                        // the method returns false.
                        browsers.TryGetValue(layerId, out player);
                    }
                }
                if (player != null)
                {
                    string id = player.AddUrl(dataObject);
                    bool playing = false;
                    // Consumes a play that PlayUrl recorded before this layer existed.
                    if(playEvents.TryRemove(layerId,out playing))
                    {
                        player.Play();
                    }
                    if(!string.IsNullOrEmpty(id))
                    {
                        // The id is escaped for a single-quoted JavaScript string literal. An
                        // empty or null id sends no callback.
                        _form.ExecuteJavascriptInMainBrowser($"valvavel.prepareUrlCallback('{HttpUtility.JavaScriptStringEncode(id)}');");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to execute stop url", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Calls Remove on each layer before emptying the dictionary.
        /// </summary>
        internal void StopAll()
        {
            foreach(var el in browsers.Values)
            {
                el.Remove();
            }
            browsers.Clear();
        }

        /// <summary>
        /// Unlike StopUrl, this removes the layer even when URLs are still queued. An unknown layer
        /// id still returns true.
        /// </summary>
        internal bool StopUrlLayer(dynamic dataObject)
        {
            string layerId = dataObject.layer;
            UrlLayer player = null;
            try
            {
                if (browsers.TryRemove(layerId, out player))
                {
                    player.Remove();
                }
            }
            catch(Exception ex)
            {
                log.Warn("Failed to execute stop url layer", ex);
                return false;
            }
            return true;
        }
    }
}
