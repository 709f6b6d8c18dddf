/*
 * Lets file-based preview controls accept a stream by spooling it into a temporary file and
 * handing that file to the FileInfo overload of Load. It also offers a helper that copies an
 * existing file to a temporary path.
 */
using System.IO;

namespace Connectivity.PreviewHandler.Core
{
  /// <summary>
  /// A base class for preview handlers that takes a file from a temporary location.
  /// </summary>
  public abstract class FileBasedPreviewHandlerControl : PreviewHandlerControl
  {

    /// <inheritdoc />
    public sealed override void Load(Stream stream)
    {
      // GetTempFileName creates an empty file, which OpenWrite then fills in 1 KB chunks until
      // Read returns 0.
      string temp = Path.GetTempFileName();

      using (FileStream write = File.OpenWrite(temp))
      {
        byte[] buffer = new byte[1024];

        int count;
        while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
        {
          write.Write(buffer, 0, count);
        }
      }

      this.Load(new FileInfo(temp));
    }

    /// <summary>
    /// The target path comes from CreateTempPath, given the source file's extension, and the copy
    /// runs in 4 KB chunks.
    /// </summary>
    protected static FileInfo MakeTemporaryCopy(FileInfo file)
    {
      string tempPath = PreviewHandlerControl.CreateTempPath(Path.GetExtension(file.Name));

      using (FileStream output = File.OpenWrite(tempPath))
      {
        // Read, write and delete sharing let the copy open a file that another process still holds
        // open for writing or deletion.
        using (FileStream input = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
        {
          byte[] buffer = new byte[1024 * 4];

          int read;
          while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
          {
            output.Write(buffer, 0, read);
          }
        }
      }

      return new FileInfo(tempPath);
    }

  }

}
