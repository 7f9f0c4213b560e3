/*
 * Lists nine change kinds, RESIZE through TOP_MOST, numbered 0 to 8 by position.
 */
using System.Web;

namespace Valvavel.PlayerContracts
{
    public enum CHANGE_EVENTS
    {
        RESIZE,
        HIDE_MOUSE,
        SHOW_MOUSE,
        BCKCOLOR,
        NAVIGATE,
        VOLUME,
        RESTART,
        TURN_ON_MONITOR,
        TOP_MOST
    }
}
