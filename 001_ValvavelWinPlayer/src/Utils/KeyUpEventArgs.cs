/*
 * Holds the key code from a key-up message and whether it was WM_SYSKEYUP.
 */
namespace Valvavel.WinPlayer.Utils
{
    public class KeyUpEventArgs
    {
        public KeyUpEventArgs(int key, bool isSystemKey)
        {
            Key = key;
            IsSystemKey = isSystemKey;
        }

        public int Key { set; get; }
        public bool IsSystemKey { set; get; }
    }
}
