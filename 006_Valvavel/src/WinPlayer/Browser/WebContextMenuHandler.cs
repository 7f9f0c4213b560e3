/*
 * Empties every context menu before it is shown, so right-clicking a page shows no menu items.
 */
using Xilium.CefGlue;

namespace WinPlayer.Browser
{
    internal sealed class WebContextMenuHandler : CefContextMenuHandler
    {
        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            model.Clear();
        }
    }
}
