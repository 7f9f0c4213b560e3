/*
 * Manages one screen layer of stacked VLC video controls on a Windows Forms form, placing them
 * from a layer description whose coordinates are scaled from the sender's window size to the form.
 * AddVideo builds VLC options, creates a control on the UI thread and queues it. The head of the
 * Videos queue is the clip being shown or about to be shown, and later entries are preloaded
 * behind it. Each clip starts playing at once; its first position change either pauses it at the
 * start until Play is called or, when Play already asked for it or it is a stream, lets it run.
 * Stop drops the head and reveals the next clip, Remove tears down the whole layer, and Play and
 * the position handler coordinate through loadLock.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Vlc.DotNet.Core;
using Vlc.DotNet.Forms;


namespace Valvavel.WinPlayer.Vlc
{
    public class VlcLayer
    {
        private Form _form;
        private DirectoryInfo _vlcFolder;
        /// <summary>
        /// VLC options appended to every clip's option list, after its own loop and extra
        /// parameters.
        /// </summary>
        private List<string> _vlcSettings;
        /// <summary>
        /// Shared by Play and the position handler under loadLock. When true, the next clip to
        /// report its first position keeps playing instead of pausing at the start; the handler
        /// clears it after each use.
        /// </summary>
        private bool startDirect;
        private bool initialized;
        readonly ILog log = LogManager.GetLogger(typeof(VlcLayer));
        private readonly object loadLock = new object();
        /// <summary>
        /// Controls that have paused at position 0 after their first position change and are
        /// waiting for Play, which removes a control from here when it starts it.
        /// </summary>
        private readonly HashSet<VlcControl> loadedControls = new HashSet<VlcControl>();
        private Rectangle layerSize;
        /// <summary>
        /// 0 places the clip in a box centred in the layer when the extra data gives a ratio; 1
        /// forces VLC's aspect ratio to the layer's width:height so the picture fills the layer.
        /// </summary>
        private int fitMode;
        /// <summary>
        /// Replaced by the layer's width:height once Initialize or AddVideo has a layer size.
        /// </summary>
        private string aspectRatio = "1920:1080";
        private Dictionary<string, TaskCompletionSource<bool>> taskDictionary = new Dictionary<string, TaskCompletionSource<bool>>();
        public VlcLayer(dynamic dataObject, Form form, DirectoryInfo vlcFolder, List<string> vlcSettings)
        {
            _form = form;
            _vlcFolder = vlcFolder;
            _vlcSettings = vlcSettings;

            // Initialize swallows parse errors and returns false; AddVideo then retries it with
            // the first clip's data.
            initialized = Initialize(dataObject);

            Videos = new ConcurrentQueue<VlcControl>();
            Vissible = false;
        }

        private bool Initialize(dynamic dataObject)
        {
            try
            {
                layerSize = GetLayerSize(dataObject);
                // A 960x540 layer gives "960:540".
                aspectRatio = layerSize.Width.ToString() + ":" + layerSize.Height.ToString();
                fitMode = (int)dataObject.fitMode;
                Identifier = dataObject.layer.ToString();
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Scales the layer rectangle from the sender's window size to the form's display area.
        /// Example: a form 1920 wide and windowWidth 960 give a factor of 2, so positionX 100 and
        /// width 480 become 200 and 960. All four values use the horizontal factor, and Int32.Parse
        /// throws on missing or non-numeric fields.
        /// </summary>
        private Rectangle GetLayerSize(dynamic dataObject)
        {
            var ndr = _form.DisplayRectangle;

            int left = Int32.Parse(dataObject.positionX.ToString());
            int top = Int32.Parse(dataObject.positionY.ToString());
            int width = Int32.Parse(dataObject.width.ToString());
            int height = Int32.Parse(dataObject.height.ToString());

            int clientAppWidth = Int32.Parse(dataObject.windowWidth.ToString());
            int clientAppheight = Int32.Parse(dataObject.windowHeight.ToString());

            var factorHorizontal = (float)ndr.Width / (float)(clientAppWidth);
            var factorVertical = (float)ndr.Height / (float)(clientAppheight);

            if (factorHorizontal != 1f)
            {
                // Rounding is away from zero, so 100.5 becomes 101 rather than 100.
                left = (int)Math.Round(left * factorHorizontal, MidpointRounding.AwayFromZero);
                top = (int)Math.Round(top * factorHorizontal, MidpointRounding.AwayFromZero);
                width = (int)Math.Round(width * factorHorizontal, MidpointRounding.AwayFromZero);
                height = (int)Math.Round(height * factorHorizontal, MidpointRounding.AwayFromZero);
            }


            return new Rectangle(left, top, width, height);
        }

        public bool Vissible { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// The head is the clip on screen or next to show; controls are enqueued only inside
        /// AddVideo's UI-thread delegate.
        /// </summary>
        private ConcurrentQueue<VlcControl> Videos { get; set; }

        /// <summary>
        /// Starts the head clip and returns true once the UI work is queued. Returns false when the
        /// queue is empty or the head is already running, after setting startDirect so the next
        /// clip to report its first position keeps running.
        /// </summary>
        public bool Play()
        {
            try
            {
                VlcControl control = null;
                if (Videos.TryPeek(out control))
                {
                    if (!control.IsRunning)
                    {
                        // Control work must run on the form's UI thread, so it is queued with
                        // BeginInvoke and Play returns before it executes.
                        _form.BeginInvoke((MethodInvoker)delegate
                        {
                            try
                            {
                                control.BringToFront();
                                Vissible = true;
                                // A clip is marked loaded only by its own first position change.
                                // If that has not happened yet, startDirect makes the position
                                // handler let the clip keep running instead of pausing it.
                                lock (loadLock)
                                {
                                    if (loadedControls.Remove(control))
                                    {
                                        log.Debug(Environment.TickCount.ToString() + " Start video " + control.Text);
                                        control.Play();
                                        control.IsRunning = true;
                                        startDirect = false;
                                    }
                                    else
                                    {
                                        startDirect = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                log.Warn("Failed to bring video to front");
                            }
                        });
                        return true;
                    }
                }

                log.Info(Environment.TickCount.ToString() + " Video on layer " + Identifier + " no yet loaded. Issue start command when loaded");
                startDirect = true;
            }
            catch (Exception e)
            {
            }
            // Swallowed exceptions also give false.
            return false;
        }

        /// <summary>
        /// Pauses the head clip on the UI thread; does nothing when no clip is queued.
        /// </summary>
        public void Pause()
        {
            VlcControl control = null;
            if (Videos.TryPeek(out control))
            {
                _form.BeginInvoke((MethodInvoker)delegate
                {
                    control.Pause();
                });
            }
        }

        /// <summary>
        /// Drops the head clip at once so Videos reflects the change immediately. Then, on the UI
        /// thread, it brings the next queued clip, if any, to the front before removing and
        /// disposing the old control. A preloaded next clip stays paused until Play.
        /// </summary>
        public void Stop()
        {
            VlcControl control = null;
            VlcControl nextControl = null;

            if (Videos.TryDequeue(out control))
            {
                log.Debug(Environment.TickCount.ToString() + " Stoping video " + control.Text);
                Videos.TryPeek(out nextControl);
                _form.BeginInvoke((MethodInvoker)delegate
                {
                    if (nextControl != null)
                    {
                        nextControl.BringToFront();
                    }

                    _form.Controls.Remove(control);
                    control.Dispose();
                });
            }
        }

        /// <summary>
        /// Counts only controls already enqueued by the UI-thread part of AddVideo.
        /// </summary>
        public bool NoVideo
        {
            get
            {
                return Videos.Count == 0;
            }
        }

        /// <summary>
        /// Builds a VLC control for one clip described by dataObject and queues it on the layer.
        /// Returns false for a duplicate of the last queued, not-yet-running clip, or for a file
        /// outside media storage. Otherwise it returns true after waiting up to 3 seconds for the
        /// UI thread to create the control.
        /// </summary>
        public bool AddVideo(dynamic dataObject)
        {
            string identifier = dataObject.identifier;

            log.Debug("Add video " + dataObject.url);

            // Rejects re-adding the clip already preloaded at the tail, matched by identifier.
            if (Videos.LastOrDefault() != null && Videos.LastOrDefault().Identifier == identifier && !Videos.LastOrDefault().IsRunning)
            {
                log.Warn("Trying to add already existing video. Abort");
                return false;
            }

            if (!initialized)
            {
                initialized = Initialize(dataObject);
            }

            string url = dataObject.url;

            // Unlike in Initialize, a parse failure here is not caught and propagates to the
            // caller. A changed position or size in the latest message replaces the stored layer
            // rectangle and its aspect ratio string.
            dynamic parms = GetLayerSize(dataObject);
            if ((parms.X != layerSize.X) || (parms.Y != layerSize.Y) || (parms.Width != layerSize.Width) || (parms.Height != layerSize.Height))
            {
                layerSize.X = parms.X;
                layerSize.Y = parms.Y;
                layerSize.Width = parms.Width;
                layerSize.Height = parms.Height;

                aspectRatio = layerSize.Width.ToString() + ":" + layerSize.Height.ToString();
            }

            int width = layerSize.Width;
            int height = layerSize.Height;
            int videoWidth = width;
            int videoHeight = height;
            int left = 0;
            int top = 0;
            bool mute = false;
            bool loop = false;

            // loop and mute stay false when the field is missing or not a boolean.
            try
            {
                loop = Boolean.Parse(dataObject.loop.ToString());
            }
            catch
            {
            }

            try
            {
                mute = Boolean.Parse(dataObject.mute.ToString());
            }
            catch
            {
            }

            string param = "";
            float ratio = 0;
            bool isStream = false;
            try
            {
                // extra is a JSON string with optional param (space-separated VLC options), ratio
                // and stream. Any failure here, such as a missing stream field, keeps the values
                // gathered up to that point.
                dynamic blob = Newtonsoft.Json.JsonConvert.DeserializeObject(dataObject.extra.ToString());
                param = blob.param;

                if (blob.ratio != null)
                {
                    ratio = (float)blob.ratio;
                }

                // Fits a box of the given width/height ratio inside the layer and centres it.
                // Example: with a 1920x1080 layer and ratio 1.5, 1920/1.5 = 1280 > 1080, so the
                // width becomes 1620 with left 150 and top 0. With a 1000x1000 layer and ratio 2,
                // 500 is not above 1000, so the height becomes 500 with top 250.
                if (ratio != 0)
                {
                    if (videoWidth / ratio > height)
                    {
                        videoWidth = (int)(height * ratio);
                    }
                    else
                    {
                        videoHeight = (int)(width / ratio);
                    }

                    left = (width - videoWidth) / 2;
                    top = (height - videoHeight) / 2;
                }

                Boolean.TryParse(blob.stream.ToString(), out isStream);
            }
            catch (Exception e)
            {
            }

            List<string> mediaSettings = new List<string>();

            // VLC repeats the input this many times.
            if (loop)
                mediaSettings.Add("input-repeat=65535");

            if (!string.IsNullOrEmpty(param))
                mediaSettings.AddRange(param.Split(" ".ToCharArray()));

            // Lägg till globala vlc inställningar
            mediaSettings.AddRange(_vlcSettings);

            // Om url ser ut som en url resp en fil
            if (!isStream)
            {
                // Without an explicit stream flag, any absolute URI counts as a stream and a
                // relative path as a file.
                isStream = Uri.IsWellFormedUriString(url, UriKind.Absolute);
            }

            if (isStream)
            {
                try
                {
                    string urlParams = url.Substring(url.IndexOf(" ") + 1);
                    url = url.Substring(0, url.IndexOf(" "));
                    if (!string.IsNullOrEmpty(urlParams))
                    {
                        string[] parametrar = urlParams.Split(" ".ToCharArray());
                        if (parametrar != null && parametrar.Length > 0)
                        {
                            foreach (var p in parametrar)
                            {
                                string test = CleanupParam(p);

                                // Tokens ending in '=' carry no value and are dropped.
                                if (!string.IsNullOrEmpty(test) && !test.EndsWith("="))
                                    mediaSettings.Add(test);
                            }
                        }
                    }
                }
                catch
                {
                }

                // Vi ska alltid ha network-catching med längden 1000 om inte i sträng med inparametrarna till klienten specifikt angivet annat.
                if (mediaSettings.FirstOrDefault(a => a.StartsWith("network-caching=")) == null)
                    mediaSettings.Add("network-caching=1000");
            }

            // Om vi kan så vill vi kunna använda inställningar per video.
            string[] options = mediaSettings.ToArray();

            // The options are joined only when debug logging is on.
            if (log.IsDebugEnabled)
            {
                var optionsAsString = mediaSettings.Aggregate(" ", (agg, item) => agg = agg + " " + item);
                log.Debug("VLC ADDED Params=" + optionsAsString);
            }

            string mediaPath = null;
            if (!isStream)
            {
                // File clips must resolve inside media storage, otherwise the clip is refused.
                mediaPath = GetMediaPath(url);
                if (mediaPath == null)
                {
                    log.Warn("Media file " + url + " is not located in the media storage. Abort");
                    return false;
                }
            }

            // Offsets from the centring step become form coordinates.
            left += layerSize.X;
            top += layerSize.Y;

            // Completed by the UI delegate so this thread can wait for the control to exist.
            TaskCompletionSource<bool> uiUpdatedTask = new TaskCompletionSource<bool>();

            _form.BeginInvoke((MethodInvoker)delegate
            {
                VlcControl videoPlayer = new VlcControl();
                videoPlayer.Dock = DockStyle.None;
                // The queue gains the control only now, when the UI thread runs this delegate.
                Videos.Enqueue(videoPlayer);

                videoPlayer.BackColor = Color.Black;
                // With fitMode 0 and a ratio box that differs from the layer, the control takes
                // the centred box; otherwise it covers the whole layer.
                if ((fitMode == 0) && ((width != videoWidth) || (height != videoHeight)))
                {
                    videoPlayer.Left = left;
                    videoPlayer.Top = top;
                    videoPlayer.Width = videoWidth;
                    videoPlayer.Height = videoHeight;
                }
                else
                {
                    videoPlayer.Left = layerSize.X;
                    videoPlayer.Top = layerSize.Y;
                    videoPlayer.Width = layerSize.Width;
                    videoPlayer.Height = layerSize.Height;
                }
                // Every control of the layer gets the layer identifier as Name, which Remove uses
                // to find leftovers.
                videoPlayer.Name = Identifier;
                videoPlayer.Spu = -1;
                videoPlayer.TabIndex = 0;
                videoPlayer.Text = url;
                videoPlayer.VlcLibDirectory = _vlcFolder;
                videoPlayer.Identifier = identifier;

                // PositionChanged decides whether the clip pauses at its start or keeps running.
                videoPlayer.EndReached += VlcControl_EndReached;
                videoPlayer.PositionChanged += VlcControl_PositionChanged;
                videoPlayer.Stopped += VlcControl_Stopped;
                videoPlayer.VlcMediaplayerOptions = options;

                _form.Controls.Add(videoPlayer);
                videoPlayer.EndInit();

                // Audio is silenced while the clip starts; the position handler applies the
                // requested mute state after the first position change.
                videoPlayer.VlcMediaPlayer.Audio.IsMute = true;
                videoPlayer.Muted = mute;
                videoPlayer.Loop = loop;
                videoPlayer.IsStream = isStream;

                videoPlayer.Show();

                log.Debug(Environment.TickCount.ToString() + "Prep video " + url);
                // Playback starts at once so the clip loads; a file clip is then paused at 0 by
                // the first position change unless Play already asked for it.
                if (isStream)
                {
                    videoPlayer.Play(url, options);
                }
                else
                {
                    url = mediaPath;
                    videoPlayer.Play(new FileInfo(url), options);
                }

                uiUpdatedTask.TrySetResult(true);
            });

            // Waits at most 3 seconds, and true is returned even when the wait times out.
            uiUpdatedTask.Task.Wait(3000);

            return true;
        }


        /// <summary>
        /// Resolves url under the configured media storage folder, or the current directory when
        /// unset, and returns the full path. Returns null when the path resolves outside that
        /// folder, for example "..\other.mp4", or when path handling throws. The trailing separator
        /// keeps a sibling such as "media2" from matching base "media".
        /// </summary>
        private string GetMediaPath(string url)
        {
            try
            {
                string mediaStorage = Valvavel.PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.MediaStorage;
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(mediaStorage) ? "." : mediaStorage);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;

                string fullPath = Path.GetFullPath(Path.Combine(basePath, url));
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    return null;

                return fullPath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checked in order and only the first match is removed, so "--" must precede "-": "--loop"
        /// becomes "loop", and ":network-caching=300" becomes "network-caching=300".
        /// </summary>
        private string[] _preSymbols = { "--", ":", "-", "&" };

        private string CleanupParam(string param)
        {
            string temp = param;

            foreach (string a in _preSymbols)
            {
                if (temp.StartsWith(a))
                {
                    temp = temp.Substring(a.Length);
                    break;
                }
            }

            return temp.Trim();
        }

        /// <summary>
        /// Runs on the UI thread: disposes every queued control, then removes any remaining form
        /// control, nested ones included, whose Name equals the layer identifier. The caller waits
        /// up to 500 ms for this and then continues either way.
        /// </summary>
        internal void Remove()
        {
            log.Debug(Environment.TickCount.ToString() + " Remove the layer panel");

            // Ta först bort vlcontrols härnäst formulärets alla kontroller.
            // De som egentligen ska tas bort vara avslutade enligt ovan... men i fall dessa av någon anledning inte har fått 
            // detta meddelande (denna metod) eller felsituation har uppstått (bakgrundsmaterial som ej sammanfaller med 
            // layoutens panelstorleker etc
            Control[] rougeControls = null;

            VlcControl vlcControl = null;

            TaskCompletionSource<bool> bufferedTask = new TaskCompletionSource<bool>();

            _form.BeginInvoke((MethodInvoker)delegate
            {
                while (!Videos.IsEmpty)
                {
                    if (Videos.TryDequeue(out vlcControl))
                    {
                        try
                        {
                            _form.Controls.Remove(vlcControl);
                            vlcControl.Dispose();
                        }
                        catch (Exception e)
                        { }
                    }
                }
                rougeControls = _form.Controls.Find(Identifier, true);
                if (rougeControls != null)
                {
                    foreach (var ro in rougeControls)
                    {
                        log.Debug("Disposing rouge vlcControl for layer " + ro.Name);
                        _form.Controls.Remove(ro);
                        ro.Dispose();
                    }
                }
                bufferedTask.SetResult(true);
            });
            bufferedTask.Task.Wait(500);
        }

        private void VlcControl_PausableChanged(object sender, VlcMediaPlayerPausableChangedEventArgs e)
        {
            log.Debug(Environment.TickCount.ToString() + " Can pause now");
        }

        private void VlcControl_Stopped(object sender, VlcMediaPlayerStoppedEventArgs e)
        {

        }

        /// <summary>
        /// Runs once per control, because it unsubscribes itself at the first position change,
        /// which marks the clip as loaded.
        /// </summary>
        private void VlcControl_PositionChanged(object sender, VlcMediaPlayerPositionChangedEventArgs e)
        {
            var videoPlayer = (sender as VlcControl);

            videoPlayer.PositionChanged -= VlcControl_PositionChanged;

            // fitMode 1 stretches the picture to the layer by overriding VLC's aspect ratio.
            if (fitMode == 1)
            {
                videoPlayer.Video.AspectRatio = aspectRatio.ToString();
            }

            lock (loadLock)
            {
                // A file clip that Play has not asked for yet is rewound, paused and recorded as
                // loaded; Play later removes it from loadedControls and starts it. Streams are
                // never paused here.
                if (!startDirect && !videoPlayer.IsStream)
                {
                    log.Debug(Environment.TickCount.ToString() + " Pause and wait for start command for " + videoPlayer.Text);
                    videoPlayer.Position = 0;
                    videoPlayer.Pause();
                    log.Debug(Environment.TickCount.ToString() + " set loaded to true");
                    loadedControls.Add(videoPlayer);
                }
                else
                {
                    log.Debug(Environment.TickCount.ToString() + " Set loaded to false and continue run");
                    log.Debug(Environment.TickCount.ToString() + " Continue to run " + videoPlayer.Text);
                    videoPlayer.IsRunning = true;

                    // BringToFront touches the form, so it is marshalled to the control's UI
                    // thread.
                    videoPlayer.BeginInvoke((MethodInvoker)delegate
                    {
                        videoPlayer.BringToFront();
                        Vissible = true;
                    });
                }
                // startDirect applies to one clip only.
                startDirect = false;
            }
            // Restores the mute state requested by AddVideo after the clip started silent.
            videoPlayer.VlcMediaPlayer.Audio.IsMute = videoPlayer.Muted;
        }

        /// <summary>
        /// When a non-looping clip ends, the head of the queue is raised, and the ended control is
        /// hidden and marked not running. Looping clips are left alone.
        /// </summary>
        private void VlcControl_EndReached(object sender, VlcMediaPlayerEndReachedEventArgs e)
        {
            VlcControl videoPlayer;

            try
            {
                videoPlayer = (sender as VlcControl);

                if (!videoPlayer.Loop)
                {
                    log.Debug(Environment.TickCount.ToString() + " Video has ended " + videoPlayer.Text);

                    _form.BeginInvoke((MethodInvoker)delegate
                    {
                        VlcControl control = null;

                        Videos.TryPeek(out control);
                        if (control != null)
                        {
                            control.BringToFront();
                            videoPlayer.Hide();
                            videoPlayer.IsRunning = false;
                        }
                    });
                }
            }
            catch (Exception e2)
            {
            }
        }

        /// <summary>
        /// True when the head clip exists and has not started running, meaning it is waiting for
        /// Play.
        /// </summary>
        internal bool IsPreloaded(dynamic dataObject)
        {
            if (Videos.Count > 0)
            {
                VlcControl control = null;
                Videos.TryPeek(out control);
                if (control != null)
                {
                    return !control.IsRunning;
                }
            }

            return false;
        }
    }
}
