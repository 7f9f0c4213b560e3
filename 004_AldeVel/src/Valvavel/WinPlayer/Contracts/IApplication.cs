/*
 * Declares window-level control: quit, resize, background colour, size validation, simulated keys
 * and mouse movement, and info strings.
 */
namespace Valvavel.WinPlayer.Contracts
{
    public interface IApplication
    {
        void Quit();
        bool SetScreenBackground(string color);
        bool Resize(int x, int y, int w, int h);
        string GetFormInfo();
        string GetBrowserInfo();
        void ValidateSize();
        void SendKey(string key);
        void SimulateMouseMove();
    }
}
