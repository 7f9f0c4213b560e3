/*
 * Manages one screen layer that shows web pages in embedded browser controls placed over the main
 * form. Each data object gives a position and size in a reference window, and these are scaled to
 * the form's display width. AddUrl builds a UrlControl for each URL, queues it and adds it to the
 * form on the UI thread. The head of the queue is the page on screen: Play brings it to front and
 * starts it, Stop dequeues it and shows the next one, and Remove empties the whole queue. All form
 * work goes through BeginInvokeOnForm, which reports the outcome through an optional
 * TaskCompletionSource that callers wait on with a timeout.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valvavel.PlayerContracts.Configuration;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using File = System.IO.File;
using Control = System.Windows.Forms.Control;

namespace Valvavel.WinPlayer.Url
{
    public class UrlLayer
    {
        private MainForm _form;
        private readonly ILog log = LogManager.GetLogger(typeof(UrlLayer));
        /// <summary>
        /// Set when Play finds nothing to start. AddUrl checks it after adding a control and calls
        /// Play again, and a successful Play clears it.
        /// </summary>
        private bool startDirect;
        /// <summary>
        /// False when Initialize threw. AddUrl then retries Initialize with its own data object
        /// until a call succeeds.
        /// </summary>
        private bool initialized;
        private bool loaded;
        /// <summary>
        /// Layer bounds in form pixels after scaling. AddUrl replaces it when a later data object
        /// gives a different geometry, and each new control takes these bounds.
        /// </summary>
        private Rectangle layerSize;
        /// <summary>
        /// Kept as the "width:height" text of layerSize; for example, 960 by 540 gives "960:540".
        /// It is rewritten whenever layerSize changes.
        /// </summary>
        private string aspectRatio = "1920:1080";
        private int fitMode = 0;
        private Dictionary<string, TaskCompletionSource<bool>> taskDictionary = new Dictionary<string, TaskCompletionSource<bool>>();
        private string remoteAddress;

        /// <summary>
        /// Initialize runs before Urls is created, so it must not touch the queue. The layer starts
        /// hidden until Play brings a control to front.
        /// </summary>
        public UrlLayer(dynamic dataObject, MainForm form)
        {
            _form = form;
            initialized = Initialize(dataObject);
            Urls = new ConcurrentQueue<UrlControl>();
            Vissible = false;
        }

        /// <summary>
        /// Any missing member or unparsable value throws, and the method then returns false so that
        /// AddUrl can retry. Fields assigned before the failure keep their new values.
        /// </summary>
        private bool Initialize(dynamic dataObject)
        {
            try
            {
                layerSize = GetLayerSize(dataObject);
                aspectRatio = layerSize.Width.ToString() + ":" + layerSize.Height.ToString();
                fitMode = (int)dataObject.fitMode;
                // The layer value as text, which Play writes into its log lines.
                Identifier = (string)dataObject.layer.ToString();
                return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Converts a rectangle given in a reference window of windowWidth by windowHeight into
        /// form pixels. The width ratio alone scales all four values. For example, a form 1920 wide
        /// with windowWidth 1280 gives a factor of 1.5, so x 100 becomes 150 and width 641 becomes
        /// 962, because 961.5 rounds away from zero. Values go through ToString and int.Parse, so
        /// numbers sent as strings work, but "10.5" throws.
        /// </summary>
        private Rectangle GetLayerSize(dynamic dataObject)
        {
            Rectangle screenRect = _form.DisplayRectangle;
            int x = int.Parse(dataObject.positionX.ToString());
            int y = int.Parse(dataObject.positionY.ToString());
            int width = int.Parse(dataObject.width.ToString());
            int height = int.Parse(dataObject.height.ToString());
            int windowWidth = int.Parse(dataObject.windowWidth.ToString());
            int windowHeight = int.Parse(dataObject.windowHeight.ToString());

            var scaleFactor = (float)screenRect.Width / (float)windowWidth;
            var scaleFactorH = (float)screenRect.Height / (float)windowHeight;

            // With a factor of exactly 1, the parsed values are used unchanged.
            if (scaleFactor != 1)
            {
                x = (int)Math.Round(x * scaleFactor, MidpointRounding.AwayFromZero);
                y = (int)Math.Round(y * scaleFactor, MidpointRounding.AwayFromZero);
                width = (int)Math.Round(width * scaleFactor, MidpointRounding.AwayFromZero);
                height = (int)Math.Round(height * scaleFactor, MidpointRounding.AwayFromZero);
            }

            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Set to true only by Play's UI-thread callback. After the constructor, nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool Vissible { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// Controls in order of arrival. The head is the page on screen or the next one to play,
        /// and later entries wait behind it. The queue is read and dequeued both on the caller's
        /// thread and inside UI-thread callbacks in Remove.
        /// </summary>
        private ConcurrentQueue<UrlControl> Urls { get; set; }

        /// <summary>
        /// Runs the action inline when already on the UI thread, so completion is set before
        /// returning; otherwise it posts the action with BeginInvoke, and completion is set when it
        /// runs. Completion gets false if the form is null, disposed or has no handle, or if the
        /// action throws. The return value only tells whether the action ran or was queued, not
        /// whether it succeeded. A null completion is allowed, and an empty failureMessage turns
        /// off logging.
        /// </summary>
        private bool BeginInvokeOnForm(MethodInvoker action, TaskCompletionSource<bool> completion, string failureMessage)
        {
            try
            {
                if (_form == null || _form.IsDisposed || !_form.IsHandleCreated)
                {
                    if (!string.IsNullOrEmpty(failureMessage))
                    {
                        log.Warn(failureMessage + ". Form is not available.");
                    }

                    completion?.TrySetResult(false);
                    return false;
                }

                if (!_form.InvokeRequired)
                {
                    try
                    {
                        action();
                        completion?.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrEmpty(failureMessage))
                        {
                            log.Warn(failureMessage, ex);
                        }

                        completion?.TrySetResult(false);
                    }

                    return true;
                }

                _form.BeginInvoke(new MethodInvoker(() =>
                {
                    try
                    {
                        action();
                        completion?.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrEmpty(failureMessage))
                        {
                            log.Warn(failureMessage, ex);
                        }

                        completion?.TrySetResult(false);
                    }
                }));

                return true;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(failureMessage))
                {
                    log.Warn(failureMessage, ex);
                }

                completion?.TrySetResult(false);
                return false;
            }
        }

        /// <summary>
        /// Starts the queue head only if it has not been started. Bringing it to front is posted
        /// without waiting, and the control's Play is called right after. Returns true only when a
        /// control was started. On an empty queue or a running head, it sets startDirect so the
        /// next AddUrl tries again.
        /// </summary>
        public bool Play()
        {
            try
            {
                UrlControl firstUrlControl = null;

                if (Urls.TryPeek(out firstUrlControl) && !firstUrlControl.IsRunning)
                {
                    BeginInvokeOnForm(new MethodInvoker(() =>
                    {
                        firstUrlControl.BringToFront();
                        Vissible = true;
                    }), null, "Failed to bring url to front");

                    firstUrlControl.Play();

                    // Marks the head as started, so a second Play does nothing and both AddUrl's
                    // duplicate check and IsPreloaded treat it as live.
                    firstUrlControl.IsRunning = true;
                    startDirect = false;
                    return true;
                }
                else
                {
                    log.Info(Environment.TickCount + " Url on layer " + Identifier + " no yet loaded. Issue start command when loaded");
                    startDirect = true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Acts only on the queue head and does nothing when the queue is empty. IsRunning stays
        /// true, so a later Play does not restart a paused head.
        /// </summary>
        public void Pause()
        {
            UrlControl current = null;

            if (Urls.TryPeek(out current))
            {
                current.Pause();
            }
        }

        /// <summary>
        /// Dequeues the head, then on the UI thread unregisters it, takes it off the form and
        /// brings the next control forward. The next control is not started here; Play has to be
        /// called for that. Does nothing when the queue is empty.
        /// </summary>
        public void Stop()
        {
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
            UrlControl currentControl = null;
            UrlControl nextControl = null;

            if (Urls.TryDequeue(out currentControl))
            {
                log.Debug(Environment.TickCount + " Stoping Url " + currentControl.Text);
                // After the dequeue, the peek yields the new head, or null if the queue is now
                // empty.
                Urls.TryPeek(out nextControl);

                BeginInvokeOnForm(new MethodInvoker(() =>
                {
                    _form.UnregisterEmbeddedBrowser(currentControl);
                    currentControl.SendToBack();
                    _form.Controls.Remove(currentControl);

                    if (nextControl != null)
                    {
                        nextControl.BringToFront();
                    }
                }), completion, "Failed to hide url thats done playing");

                // Waits at most 500 ms for the UI work and then carries on whether or not it ran.
                completion.Task.Wait(500);

                // Disposal runs 100 ms later from a background task but is posted back to the UI
                // thread, where WinForms controls are disposed. Unregistering again there is
                // harmless for a control already removed.
                Task urlTask = new Task(() =>
                {
                    Thread.Sleep(100);
                    try
                    {
                        log.Debug("Disposing UrlControl " + currentControl.Name);

                        BeginInvokeOnForm(new MethodInvoker(() =>
                        {
                            _form.UnregisterEmbeddedBrowser(currentControl);

                            if (!currentControl.IsDisposed)
                            {
                                currentControl.Dispose();
                            }
                        }), null, "Failed to dispose url");
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Failed to dispose url", ex);
                    }
                });
                urlTask.Start();
            }
        }

        public bool NoUrl
        {
            get
            {
                return Urls.Count == 0;
            }
        }


        /// <summary>
        /// Builds a UrlControl for dataObject.url and appends it to the queue. If the last queued
        /// control has the same identifier and has not started, the call returns null; the same
        /// identifier on a running control is accepted. Controls already queued keep their bounds
        /// when the geometry changes.
        /// </summary>
        public string AddUrl(dynamic dataObject)
        {
            UrlControl url = null;

            string identifier = dataObject.identifier;
            log.Debug("Add url " + dataObject.url);

            // LastOrDefault walks a snapshot of the queue on each of the three calls.
            if (Urls.LastOrDefault() != null && Urls.LastOrDefault().Identifier == identifier && !Urls.LastOrDefault().IsRunning)
            {
                log.Warn("Trying to add already existing url. Abort");
                return null;
            }

            if (!initialized)
            {
                initialized = Initialize(dataObject);
            }

            string urlAdr = dataObject.url;
            // The Rectangle is held as dynamic, so X, Y, Width and Height are bound at runtime.
            dynamic spacialObj = GetLayerSize(dataObject);

            if (spacialObj.X != layerSize.X || spacialObj.Y != layerSize.Y || spacialObj.Width != layerSize.Width || spacialObj.Height != layerSize.Height)
            {
                layerSize.X = spacialObj.X;
                layerSize.Y = spacialObj.Y;
                layerSize.Width = spacialObj.Width;
                layerSize.Height = spacialObj.Height;
                aspectRatio = layerSize.Width.ToString() + ":" + layerSize.Height.ToString();
            }

            int width = layerSize.Width;
            int height = layerSize.Height;
            int x = 0;
            int y = 0;

            try
            {
                if (bool.Parse(dataObject.mute.ToString()))
                {
                }
            }
            catch
            {
            }

            bool canBeParsed = Uri.IsWellFormedUriString(urlAdr, UriKind.Absolute);
            bool isIncognito = false;

            // Incognito is read only when extra.Incognito is a JValue. A missing extra or a
            // non-boolean value throws inside the try and leaves false.
            try
            {
                if (dataObject.extra.Incognito is JValue)
                {
                    isIncognito = (bool)dataObject.extra.Incognito;
                }
            }
            catch
            {
            }

            x = x + layerSize.X;
            y = y + layerSize.Y;

            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
            string cachePath = string.Empty;
            CefSharp.IRequestContext requestContext = null;

            // When the global setting or the per-URL flag is on, each control gets its own
            // RequestContext with a fresh cache folder named by a new GUID, so cookies and cache
            // are not shared. Otherwise cachePath stays empty, requestContext stays null and the
            // last constructor argument is false.
            if (Valvavel.PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.IncognitoBrowser || isIncognito)
            {
                cachePath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.CacheStorage, "browser_incognito_" + Guid.NewGuid().ToString());
                requestContext = new CefSharp.RequestContext(new CefSharp.RequestContextSettings()
                {
                    CachePath = cachePath
                });
            }

            url = new UrlControl(urlAdr, cachePath, requestContext, !string.IsNullOrEmpty(cachePath));

            url.Dock = DockStyle.None;
            // Enqueued before the UI thread adds it to the form, so Play and IsPreloaded can see
            // it even if that add times out.
            Urls.Enqueue(url);

            url.BackColor = Color.White;
            url.Left = layerSize.X;
            url.Top = layerSize.Y;
            url.Width = layerSize.Width;
            url.Height = layerSize.Height;
            url.Name = identifier;
            url.TabIndex = 0;
            url.Text = urlAdr;
            url.Identifier = identifier;

            BeginInvokeOnForm(new MethodInvoker(() =>
            {
                _form.RegisterEmbeddedBrowser(url);
                _form.Controls.Add(url);
                url.Show();
            }), completion, "Failed to add url control");
            // Continues after 5000 ms even if the UI thread has not yet run the add.
            completion.Task.Wait(5000);

            if (startDirect)
            {
                // Play starts the queue head, which may be an older control rather than the one
                // just added.
                Play();
            }

            // For example, "about:blank?identifier=abc" returns "abc", taking the text after the
            // last "="; other URLs return an empty string.
            if (urlAdr.StartsWith("about:blank?identifier="))
            {
                return urlAdr.Substring(urlAdr.LastIndexOf("=") + 1);
            }

            return "";
        }

        /// <summary>
        /// Fetches the DevTools target list from the local remote-debugging port. Returns the
        /// webSocketDebuggerUrl of the first target whose url equals the argument exactly, or an
        /// empty string when nothing matches or the request or parsing fails.
        /// </summary>
        private string GetRemoteIdentifier(string remoteIdentifier)
        {
            string socketDebbugerAdress = "";

            try
            {
                using (WebClient client = new WebClient())
                {
                    var array = JArray.Parse(client.DownloadString(GetRemoteAddess()));

                    foreach (var item in array)
                    {
                        if (item["url"].ToString().Equals(remoteIdentifier))
                        {
                            socketDebbugerAdress = item["webSocketDebuggerUrl"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return socketDebbugerAdress;
        }

        private string GetRemoteAddess()
        {
            // Adding TickCount as a query value makes each request URL differ.
            return "http://localhost:" + Valvavel.PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort + "/json/list?t=" + Environment.TickCount;
        }

        /// <summary>
        /// Empties the whole queue. From a non-UI thread, each dequeue is posted and waited on for
        /// up to 500 ms; on the UI thread, it dequeues directly. Collected controls are then
        /// disposed by a background task.
        /// </summary>
        internal void Remove()
        {
            log.Debug(Environment.TickCount + " Remove the layer panel");
            List<UrlControl> playerControlsToDispose = new List<UrlControl>();
            bool disposeStarted = false;

            while (!Urls.IsEmpty)
            {
                if (_form.InvokeRequired)
                {
                    TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
                    BeginInvokeOnForm(new MethodInvoker(() =>
                    {
                        UrlControl current;

                        if (Urls.TryDequeue(out current))
                        {
                            _form.UnregisterEmbeddedBrowser(current);
                            current.SendToBack();
                            _form.Controls.Remove(current);
                            // playerControlsToDispose is a plain List filled by UI-thread
                            // callbacks. A callback that runs after the background task has taken
                            // its copy disposes the control itself.
                            lock (playerControlsToDispose)
                            {
                                if (!disposeStarted)
                                {
                                    playerControlsToDispose.Add(current);
                                    current = null;
                                }
                            }

                            if (current != null && !current.IsDisposed)
                            {
                                current.Dispose();
                            }
                        }
                    }), completion, "Failed to remove url control");
                    completion.Task.Wait(500);
                }
                else
                {
                    UrlControl current;

                    if (Urls.TryDequeue(out current))
                    {
                        _form.UnregisterEmbeddedBrowser(current);
                        current.SendToBack();
                        _form.Controls.Remove(current);
                        playerControlsToDispose.Add(current);
                    }
                }
            }

            Task playerControlTask = new Task(() =>
            {
                Thread.Sleep(100);

                List<UrlControl> controlsSnapshot;
                lock (playerControlsToDispose)
                {
                    disposeStarted = true;
                    controlsSnapshot = playerControlsToDispose.ToList();
                }

                foreach (UrlControl urlControl in controlsSnapshot)
                {
                    try
                    {
                        log.Debug("Disposing urlControl " + urlControl.Name);

                        // Dispose on the UI thread
                        UrlControl controlToDispose = urlControl;
                        BeginInvokeOnForm(new MethodInvoker(() =>
                        {
                            _form.UnregisterEmbeddedBrowser(controlToDispose);

                            if (!controlToDispose.IsDisposed)
                            {
                                controlToDispose.Dispose();
                            }
                        }), null, "Failed to dispose urlControl");

                        // Posts are spaced 100 ms apart, so with three controls the task runs for
                        // about 100 + 3 × 100 = 400 ms.
                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Failed to dispose urlControl", ex);
                    }
                }
            });
            playerControlTask.Start();
        }

        /// <summary>
        /// True only when a head exists and has not been started, meaning a page is ready for Play.
        /// An empty queue or a running head gives false, and dataObject is not read.
        /// </summary>
        internal bool IsPreloaded(dynamic dataObject)
        {
            UrlControl current = null;

            if (Urls.TryPeek(out current) && !current.IsRunning)
            {
                return true;
            }

            return false;
        }
    }
}
