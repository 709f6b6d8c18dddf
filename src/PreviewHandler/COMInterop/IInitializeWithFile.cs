using System.Runtime.InteropServices;

namespace Connectivity.PreviewHandler.COMInterop
{
    /// <summary>
    /// The shell hands a preview handler the path of the file to show.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    public interface IInitializeWithFile
    {
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }
}
