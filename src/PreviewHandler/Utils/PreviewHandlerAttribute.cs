using System;

namespace Connectivity.PreviewHandler.Utils
{

  /// <summary>
  /// Metadata about a preview handler.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public sealed class PreviewHandlerAttribute : Attribute
  {
    /// <summary>
    /// Only one attribute is allowed per class and it is not inherited, so each handler class must
    /// declare its own.
    /// </summary>
    private readonly string name;
    private readonly string extension;
    private readonly string appId;

    /// <param name="name">The name to display in the Preview Handler Manager.</param>
    /// <param name="extension">The extensions that the preview handler supports, separated by semicolon, e.g. ".dwf;.dwfx".</param>
    /// <param name="appId">App ID. This identifies the file extension described by the attribute with the preview handler surrogate host in the registry.</param>
    public PreviewHandlerAttribute(string name, string extension, string appId)
    {
      // All three arguments are required, and null throws ArgumentNullException. Empty strings are
      // accepted.
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }

      if (extension == null)
      {
        throw new ArgumentNullException("extension");
      }

      if (appId == null)
      {
        throw new ArgumentNullException("appId");
      }

      this.name = name;
      this.extension = extension;
      this.appId = appId;
    }

    public string Name
    {
      get
      {
        return this.name;
      }
    }

    public string Extension
    {
      get
      {
        return this.extension;
      }
    }

    public string AppId
    {
      get
      {
        return this.appId;
      }
    }
  }

}
