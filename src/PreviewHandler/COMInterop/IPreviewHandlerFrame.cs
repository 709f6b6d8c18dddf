using System;
using System.Runtime.InteropServices;

namespace Connectivity.PreviewHandler.COMInterop
{
    /// <summary>
    /// The preview host's frame, reached through the site: it takes the keystrokes that the
    /// preview does not handle.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("fec87aaf-35f9-447a-adb7-20234491401a")]
    public interface IPreviewHandlerFrame
    {
        void GetWindowContext(IntPtr pinfo);
        [PreserveSig]
        uint TranslateAccelerator(ref MSG pmsg);
    }
}
