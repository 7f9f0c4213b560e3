/*
 * Window-positioning flags that can be combined with bitwise OR because of [Flags]. FrameChanged
 * has the same value as DrawFrame, and NoReposition the same as NoOwnerZOrder.
 */
using System;
namespace WinPlayer
{
    [Flags]
    internal enum SetWindowPosFlags : uint
    {
        AsyncWindowPosition = 16384u,
        DeferErase = 8192u,
        DrawFrame = 32u,
        FrameChanged = 32u,
        HideWindow = 128u,
        NoActivate = 16u,
        NoCopyBits = 256u,
        NoMove = 2u,
        NoOwnerZOrder = 512u,
        NoRedraw = 8u,
        NoReposition = 512u,
        NoSendChanging = 1024u,
        NoSize = 1u,
        NoZOrder = 4u,
        ShowWindow = 64u
    }
}
