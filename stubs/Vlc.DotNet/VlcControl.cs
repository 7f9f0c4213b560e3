/*
 * Stand-in for Vlc.DotNet (the WinForms VlcControl around libvlc's media player). No video is
 * decoded: playing a file or stream runs a clock on a background thread that raises the events in
 * VLC's order (PositionChanged while the medium plays, EndReached at its end, Stopped when playback
 * is stopped), honouring the start-time, stop-time, run-time and input-repeat options, and the
 * control shows what it plays.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Core
{
    public interface IAudioManagement
    {
        bool IsMute { get; set; }
    }

    public interface IVideoManagement
    {
        string AspectRatio { get; set; }
    }

    public class VlcMediaPlayer
    {
        internal VlcMediaPlayer()
        {
            Audio = new AudioManagement();
            Video = new VideoManagement();
        }

        public IAudioManagement Audio { get; private set; }
        public IVideoManagement Video { get; private set; }

        private class AudioManagement : IAudioManagement
        {
            public bool IsMute { get; set; }
        }

        private class VideoManagement : IVideoManagement
        {
            public string AspectRatio { get; set; }
        }
    }

    public class VlcMediaPlayerPositionChangedEventArgs : EventArgs
    {
        public VlcMediaPlayerPositionChangedEventArgs(float newPosition)
        {
            NewPosition = newPosition;
        }

        public float NewPosition { get; private set; }
    }

    public class VlcMediaPlayerEndReachedEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerStoppedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Never raised (the player does not subscribe to PausableChanged): only the type its handler
    /// is declared with.
    /// </summary>
    public class VlcMediaPlayerPausableChangedEventArgs : EventArgs
    {
    }
}

namespace Vlc.DotNet.Forms
{
    public class VlcControl : Control, ISupportInitialize
    {
        /// <summary>
        /// Nothing here reads a medium's length, so every file or stream lasts this many seconds
        /// unless its stop-time or run-time option says otherwise.
        /// </summary>
        private const double MediumSeconds = 10;

        /// <summary>
        /// How often the clock advances and PositionChanged is raised while playing.
        /// </summary>
        private const int TickMilliseconds = 250;

        private enum PlayState
        {
            NothingSpecial,
            Playing,
            Paused,
            Ended,
            Stopped,
            Error
        }

        private readonly object _sync = new object();
        private string _mrl;
        private bool _canOpen;
        private double _startTime;
        private double _endTime;
        private double _length;
        private int _repeats;
        private int _repeatsLeft;
        private double _time;
        private PlayState _state = PlayState.NothingSpecial;

        /// <summary>
        /// Raised by each new medium or stop, so the clock thread of the one before ends.
        /// </summary>
        private int _generation;

        public VlcControl()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public DirectoryInfo VlcLibDirectory { get; set; }
        public string[] VlcMediaplayerOptions { get; set; }
        public VlcMediaPlayer VlcMediaPlayer { get; private set; }
        public int Spu { get; set; }

        public IVideoManagement Video
        {
            get { return VlcMediaPlayer.Video; }
        }

        /// <summary>
        /// How far into the medium playback is, 0 to 1.
        /// </summary>
        public float Position
        {
            get
            {
                lock (_sync)
                {
                    return _length > 0 ? (float)(_time / _length) : 0f;
                }
            }
            set
            {
                lock (_sync)
                {
                    _time = value * _length;
                }
            }
        }

        public event EventHandler<VlcMediaPlayerPositionChangedEventArgs> PositionChanged;
        public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;
        public event EventHandler<VlcMediaPlayerStoppedEventArgs> Stopped;

        public void BeginInit()
        {
        }

        /// <summary>
        /// Makes the media player (libvlc would be loaded from VlcLibDirectory here).
        /// </summary>
        public void EndInit()
        {
            if (VlcMediaPlayer == null)
            {
                VlcMediaPlayer = new VlcMediaPlayer();
            }
        }

        public void Play(FileInfo file, params string[] options)
        {
            SetMedia(file.FullName, file.Exists, options);
            Play();
        }

        public void Play(string mrl, params string[] options)
        {
            SetMedia(mrl, true, options);
            Play();
        }

        /// <summary>
        /// Starts the medium from its start, or resumes it when paused.
        /// </summary>
        public void Play()
        {
            lock (_sync)
            {
                if (_mrl == null || _state == PlayState.Playing)
                {
                    return;
                }
                if (_state == PlayState.Paused)
                {
                    _state = PlayState.Playing;
                    return;
                }
                if (!_canOpen)
                {
                    // VLC raises EncounteredError for a medium it cannot open; nothing plays.
                    _state = PlayState.Error;
                }
                else
                {
                    _time = _startTime;
                    _repeatsLeft = _repeats;
                    _state = PlayState.Playing;
                    int generation = ++_generation;
                    var clock = new Thread(() => RunClock(generation))
                    {
                        IsBackground = true,
                        Name = "VlcControl clock"
                    };
                    clock.Start();
                }
            }
            Repaint();
        }

        /// <summary>
        /// Toggles pause, as libvlc does.
        /// </summary>
        public void Pause()
        {
            lock (_sync)
            {
                if (_state == PlayState.Playing)
                {
                    _state = PlayState.Paused;
                }
                else if (_state == PlayState.Paused)
                {
                    _state = PlayState.Playing;
                }
            }
            Repaint();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopClock();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string text;
            lock (_sync)
            {
                text = "VLC " + _state + ": " + (_mrl ?? "(no medium)") + Environment.NewLine
                    + _time.ToString("0.0", CultureInfo.InvariantCulture) + " / " + _endTime.ToString("0.0", CultureInfo.InvariantCulture) + " s"
                    + (VlcMediaPlayer != null && VlcMediaPlayer.Audio.IsMute ? "  muted" : "");
            }
            using (var brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(text, Font, brush, ClientRectangle);
            }
        }

        private void SetMedia(string mrl, bool canOpen, string[] options)
        {
            StopClock();

            double? startTime = null;
            double? stopTime = null;
            double? runTime = null;
            int repeats = 0;
            foreach (var list in new[] { VlcMediaplayerOptions, options })
            {
                foreach (var option in list ?? new string[0])
                {
                    string[] parts = option.TrimStart('-', ':').Split(new[] { '=' }, 2);
                    double seconds;
                    if (parts.Length < 2 || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        continue;
                    }
                    switch (parts[0])
                    {
                        case "start-time":
                            startTime = seconds;
                            break;
                        case "stop-time":
                            stopTime = seconds;
                            break;
                        case "run-time":
                            runTime = seconds;
                            break;
                        case "input-repeat":
                            repeats = (int)seconds;
                            break;
                    }
                }
            }

            lock (_sync)
            {
                _mrl = mrl;
                _canOpen = canOpen;
                _startTime = startTime ?? 0;
                _endTime = stopTime ?? MediumSeconds;
                if (runTime.HasValue)
                {
                    _endTime = Math.Min(_endTime, _startTime + runTime.Value);
                }
                _endTime = Math.Max(_endTime, _startTime);
                _length = Math.Max(MediumSeconds, _endTime);
                _repeats = repeats;
                _time = 0;
                _state = PlayState.NothingSpecial;
            }
        }

        /// <summary>
        /// Stops what plays: its clock thread raises Stopped as it ends.
        /// </summary>
        private void StopClock()
        {
            lock (_sync)
            {
                _generation++;
                if (_state == PlayState.Playing || _state == PlayState.Paused)
                {
                    _state = PlayState.Stopped;
                }
            }
        }

        private void RunClock(int generation)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                Thread.Sleep(TickMilliseconds);
                bool stopped = false;
                bool ended = false;
                float? position = null;
                lock (_sync)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    double elapsed = now - last;
                    last = now;
                    if (generation != _generation)
                    {
                        stopped = true;
                    }
                    else if (_state == PlayState.Playing)
                    {
                        _time += elapsed;
                        if (_time >= _endTime)
                        {
                            if (_repeatsLeft > 0)
                            {
                                _repeatsLeft--;
                                _time = _startTime;
                            }
                            else
                            {
                                _time = _endTime;
                                _state = PlayState.Ended;
                                ended = true;
                            }
                        }
                        position = (float)(_time / _length);
                    }
                }

                if (stopped)
                {
                    var stoppedHandler = Stopped;
                    if (stoppedHandler != null)
                    {
                        stoppedHandler(this, new VlcMediaPlayerStoppedEventArgs());
                    }
                    return;
                }
                if (position.HasValue && !ended)
                {
                    var positionChanged = PositionChanged;
                    if (positionChanged != null)
                    {
                        positionChanged(this, new VlcMediaPlayerPositionChangedEventArgs(position.Value));
                    }
                }
                if (position.HasValue)
                {
                    Repaint();
                }
                if (ended)
                {
                    var endReached = EndReached;
                    if (endReached != null)
                    {
                        endReached(this, new VlcMediaPlayerEndReachedEventArgs());
                    }
                    return;
                }
            }
        }

        private void Repaint()
        {
            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke((MethodInvoker)Invalidate);
                }
            }
            catch (InvalidOperationException)
            {
                // Disposed meanwhile: nothing left to show on.
            }
        }
    }
}
