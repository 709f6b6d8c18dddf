using System;
using System.IO;
using System.Windows.Forms;

namespace Connectivity.PreviewHandler.Core
{
  /// <summary>
  /// The control a preview handler shows in the preview host's window.
  /// </summary>
  public abstract class PreviewHandlerControl : UserControl
  {

    private IntPtr m_parentHwnd;

    /// <summary>
    /// The preview host's window that holds this control.
    /// </summary>
    public IntPtr ParentHwnd
    {
      get
      {
        return this.m_parentHwnd;
      }
      set
      {
        this.m_parentHwnd = value;
      }
    }

    /// <summary>
    /// Shows the file.
    /// </summary>
    public new abstract void Load(FileInfo file);

    /// <summary>
    /// Shows the content of the stream.
    /// </summary>
    public new abstract void Load(Stream stream);

    /// <summary>
    /// Lets go of what Load showed.
    /// </summary>
    public abstract void Unload();

    /// <summary>
    /// Returns a new unique path in the temp folder that ends in the extension.
    /// </summary>
    protected static string CreateTempPath(string extension)
    {
      return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
    }

  }

}
