using System;
using System.Runtime.InteropServices;

namespace Connectivity.PreviewHandler.COMInterop
{
    /// <summary>
    /// Gives the preview host the window of the preview.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000114-0000-0000-C000-000000000046")]
    public interface IOleWindow
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }
}
