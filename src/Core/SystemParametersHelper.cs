/*
 * Switches the Windows window animation off or on through user32's SystemParametersInfo with
 * SPI_SETANIMATION. Each public method fills an ANIMATIONINFO, copies it into unmanaged memory,
 * passes that pointer with its size, and frees the memory in finally. SPIF_SENDCHANGE broadcasts
 * the setting change to running windows.
 */
using System.Runtime.InteropServices;

namespace GamingOptimizer.Core;

internal static class SystemParametersHelper
{
    private const uint SPI_SETANIMATION    = 0x0049;
    private const uint SPI_SETMENUANIMATION = 0x1003;
    private const uint SPIF_SENDCHANGE     = 0x0002;

    /// <summary>
    /// Mirrors the native ANIMATIONINFO layout; cbSize must carry the struct size, 8 bytes, for the
    /// call to accept it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ANIMATIONINFO
    {
        public uint cbSize;
        public int  iMinAnimate;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, nint pvParam, uint fWinIni);

    public static void SetBestPerformance()
    {
        // An iMinAnimate of 0 turns the animation off, while SetBestAppearance passes 1 to turn it
        // on.
        var info = new ANIMATIONINFO { cbSize = (uint)Marshal.SizeOf<ANIMATIONINFO>(), iMinAnimate = 0 };
        var ptr  = Marshal.AllocHGlobal(Marshal.SizeOf<ANIMATIONINFO>());
        try
        {
            Marshal.StructureToPtr(info, ptr, false);
            SystemParametersInfo(SPI_SETANIMATION, (uint)Marshal.SizeOf<ANIMATIONINFO>(), ptr, SPIF_SENDCHANGE);
        }
        finally { Marshal.FreeHGlobal(ptr); }
    }

    public static void SetBestAppearance()
    {
        var info = new ANIMATIONINFO { cbSize = (uint)Marshal.SizeOf<ANIMATIONINFO>(), iMinAnimate = 1 };
        var ptr  = Marshal.AllocHGlobal(Marshal.SizeOf<ANIMATIONINFO>());
        try
        {
            Marshal.StructureToPtr(info, ptr, false);
            SystemParametersInfo(SPI_SETANIMATION, (uint)Marshal.SizeOf<ANIMATIONINFO>(), ptr, SPIF_SENDCHANGE);
        }
        finally { Marshal.FreeHGlobal(ptr); }
    }
}
