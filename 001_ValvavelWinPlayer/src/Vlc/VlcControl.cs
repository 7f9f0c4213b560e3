/*
 * A VLC control that also carries what VlcLayer keeps about one video: its identifier, whether it
 * is running, muted or looping, and whether it plays a stream rather than a file.
 */
namespace Valvavel.WinPlayer.Vlc
{
    public class VlcControl : global::Vlc.DotNet.Forms.VlcControl
    {
        public string Identifier { get; set; }
        public bool IsRunning { get; set; }
        public bool Muted { get; set; }
        public bool Loop { get; set; }
        public bool IsStream { get; set; }
    }
}
