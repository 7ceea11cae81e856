namespace QualeBex
{
    using System.Runtime.InteropServices;

    public enum PageAnimation
    {
        None
    }

    public enum WindowDockPosition
    {
        Undocked,
        Left,
        Right
    }

    /// <summary>
    /// Sequential layout keeps the fields in their declared order, which must match the native
    /// MINMAXINFO for marshalling. Do not reorder, add or remove fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        /// <summary>
        /// Reserved; do not use.
        /// </summary>
        public POINT ptReserved;      

        /// <summary>
        /// The maximized width (x member) and the maximized height (y member) of the window. For top-level windows, this value is based on the width of the primary monitor.
        /// </summary>
        public POINT ptMaxSize;      

        /// <summary>
        /// The position of the left edge of the maximized window (x member) and the position of the top edge of the maximized window (y member). For top-level windows, this value is based on the position of the primary 
        /// monitor.
        /// </summary>
        public POINT ptMaxPosition;

        /// <summary>
        /// The minimum tracking width (x member) and the minimum tracking 
        /// height (y member) of the window. This value can be obtained 
        /// programmatically from the system metrics SM_CXMINTRACK and 
        /// SM_CYMINTRACK (SM_CXMINTRACK and SM_CYMINTRACK in the Platform SDK).
        /// </summary>
        public POINT ptMinTrackSize;      

        /// <summary>
        /// The maximum tracking width (x member) and the maximum tracking 
        /// height (y member) of the window. This value is based on the size of the virtual screen and can be obtained programmatically from the 
        /// system metrics SM_CXMAXTRACK and SM_CYMAXTRACK (SM_CXMAXTRACK and SM_CYMAXTRACK in the Platform SDK).
        /// </summary>
        public POINT ptMaxTrackSize;
    }      

    /// <summary>
    /// The native POINT: x and y in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;

        public int Y;
    }

    /// <summary>
    /// The uint backing and these values mirror the Win32 MONITOR_DEFAULTTO* flags passed to native
    /// calls, so they must not be renumbered.
    /// </summary>
    internal enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTONULL = 0x00000000u,
        MONITOR_DEFAULTTOPRIMARY = 0x00000001u,
        MONITOR_DEFAULTTONEAREST = 0x00000002u
    }
}
