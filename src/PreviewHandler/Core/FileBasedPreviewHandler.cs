using System.IO;
using System.Runtime.InteropServices;
using Connectivity.PreviewHandler.COMInterop;

namespace Connectivity.PreviewHandler.Core
{
  /// <summary>
  /// Base class for preview handlers that get their content as a file.
  /// </summary>
  [ComVisible(true)]
  public abstract class FileBasedPreviewHandler : PreviewHandler, IInitializeWithFile
  {

    private string m_filePath;
    private uint m_fileMode;

    /// <summary>
    /// Only stores the path and mode. Load later opens the path, so Initialize must be called
    /// before Load.
    /// </summary>
    void IInitializeWithFile.Initialize(string pszFilePath, uint grfMode)
    {
      this.m_filePath = pszFilePath;
      this.m_fileMode = grfMode;
    }

    protected override void Load(PreviewHandlerControl c)
    {
      c.Load(new FileInfo(this.m_filePath));
    }

  }

}
