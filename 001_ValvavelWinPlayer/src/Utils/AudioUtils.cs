/*
 * The system's wave output volume through winmm: saved when the player starts, restored when it
 * stops, and set from the player's volume setting (0-100).
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace Valvavel.WinPlayer.Utils
{
    public static class AudioUtils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AudioUtils));

        private static uint? savedVolume;

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        public static void SaveAudioState()
        {
            try
            {
                uint volume;
                waveOutGetVolume(IntPtr.Zero, out volume);
                savedVolume = volume;
            }
            catch (Exception e)
            {
                log.Warn("Failed to read the audio volume", e);
            }
        }

        public static void RestoreAudioState()
        {
            try
            {
                if (savedVolume != null)
                {
                    waveOutSetVolume(IntPtr.Zero, savedVolume.Value);
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to restore the audio volume", e);
            }
        }

        public static void SetVolume(int level)
        {
            try
            {
                // The low word is the left channel and the high word the right one.
                uint channel = (uint)(Math.Max(0, Math.Min(100, level)) * 0xFFFF / 100);
                waveOutSetVolume(IntPtr.Zero, channel | (channel << 16));
            }
            catch (Exception e)
            {
                log.Warn("Failed to set the audio volume to " + level, e);
            }
        }
    }
}
