using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Connectivity.PreviewHandler.COMInterop;
using Connectivity.PreviewHandler.Utils;
using Microsoft.Win32;

namespace Connectivity.PreviewHandler.Core
{
  /// <summary>
  /// Base class for preview handlers: shows the control of CreatePreviewHandlerControl in the
  /// preview host's window, and registers the handler from its PreviewHandlerAttribute.
  /// </summary>
  [ComVisible(true)]
  public abstract class PreviewHandler : IPreviewHandler, IOleWindow, IObjectWithSite
  {

    private const uint c_S_FALSE = 1;
    private const string c_previewHandlers = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\PreviewHandlers";
    private const string c_previewHandlerShellEx = "\\shellex\\{8895B1C6-B41F-4C1C-A562-0D564250836F}";

    private readonly PreviewHandlerControl m_control;
    private IntPtr m_parentHwnd;
    private Rectangle m_windowBounds;
    private object m_site;
    private IPreviewHandlerFrame m_frame;

    /// <summary>
    /// Creates the control and its handle, so the constructing thread, the preview thread, owns it.
    /// </summary>
    protected PreviewHandler()
    {
      this.m_control = this.CreatePreviewHandlerControl();
      IntPtr handle = this.m_control.Handle;
    }

    protected abstract PreviewHandlerControl CreatePreviewHandlerControl();

    /// <summary>
    /// Loads the content into the control.
    /// </summary>
    protected abstract void Load(PreviewHandlerControl c);

    /// <summary>
    /// Runs d on the preview thread, and waits for it.
    /// </summary>
    protected void InvokeOnPreviewThread(MethodInvoker d)
    {
      this.m_control.Invoke(d);
    }

    void IPreviewHandler.SetWindow(IntPtr hwnd, ref RECT rect)
    {
      this.m_parentHwnd = hwnd;
      this.m_windowBounds = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
      this.InvokeOnPreviewThread(delegate()
      {
        this.m_control.ParentHwnd = this.m_parentHwnd;
        // A window of this process is a Windows Forms control; the system's preview host is
        // another process, whose window takes the control through SetParent.
        Control host = Control.FromHandle(this.m_parentHwnd);
        if (host != null)
        {
          host.Controls.Add(this.m_control);
        }
        else
        {
          SetParent(this.m_control.Handle, this.m_parentHwnd);
        }
      });
    }

    void IPreviewHandler.SetRect(ref RECT rect)
    {
      this.m_windowBounds = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
      this.InvokeOnPreviewThread(delegate() { this.m_control.Bounds = this.m_windowBounds; });
    }

    void IPreviewHandler.DoPreview()
    {
      this.InvokeOnPreviewThread(delegate()
      {
        this.Load(this.m_control);
        this.m_control.Bounds = this.m_windowBounds;
        this.m_control.Visible = true;
      });
    }

    void IPreviewHandler.Unload()
    {
      this.InvokeOnPreviewThread(delegate()
      {
        this.m_control.Visible = false;
        this.m_control.Unload();
      });
    }

    void IPreviewHandler.SetFocus()
    {
      this.InvokeOnPreviewThread(delegate() { this.m_control.Focus(); });
    }

    void IPreviewHandler.QueryFocus(out IntPtr phwnd)
    {
      phwnd = GetFocus();
    }

    /// <summary>
    /// Hands the keystroke to the preview host's frame; without one it is not handled (S_FALSE).
    /// </summary>
    uint IPreviewHandler.TranslateAccelerator(ref MSG pmsg)
    {
      if (this.m_frame != null)
      {
        return this.m_frame.TranslateAccelerator(ref pmsg);
      }
      return c_S_FALSE;
    }

    void IOleWindow.GetWindow(out IntPtr phwnd)
    {
      phwnd = this.m_control.Handle;
    }

    void IOleWindow.ContextSensitiveHelp(bool fEnterMode)
    {
      throw new NotImplementedException();
    }

    void IObjectWithSite.SetSite(object pUnkSite)
    {
      this.m_site = pUnkSite;
      this.m_frame = pUnkSite as IPreviewHandlerFrame;
    }

    void IObjectWithSite.GetSite(ref Guid riid, out object ppvSite)
    {
      ppvSite = this.m_site;
    }

    /// <summary>
    /// Called by COM registration: makes a class that carries PreviewHandlerAttribute the preview
    /// handler of its extensions, run by the preview handler surrogate host.
    /// </summary>
    [ComRegisterFunction]
    public static void Register(Type t)
    {
      PreviewHandlerAttribute attr = (PreviewHandlerAttribute)Attribute.GetCustomAttribute(t, typeof(PreviewHandlerAttribute));
      if (attr == null)
      {
        return;
      }

      string guid = t.GUID.ToString("B");
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + guid))
      {
        key.SetValue("DisplayName", attr.Name);
        key.SetValue("AppID", attr.AppId);
      }

      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("AppID\\" + attr.AppId))
      {
        key.SetValue("DllSurrogate", "%SystemRoot%\\prevhost.exe", RegistryValueKind.ExpandString);
      }

      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(c_previewHandlers))
      {
        key.SetValue(guid, attr.Name);
      }

      foreach (string extension in attr.Extension.Split(';'))
      {
        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(extension + c_previewHandlerShellEx))
        {
          key.SetValue(null, guid);
        }
      }
    }

    /// <summary>
    /// Called by COM unregistration: removes what Register wrote. What is already gone is skipped.
    /// </summary>
    [ComUnregisterFunction]
    public static void Unregister(Type t)
    {
      PreviewHandlerAttribute attr = (PreviewHandlerAttribute)Attribute.GetCustomAttribute(t, typeof(PreviewHandlerAttribute));
      if (attr == null)
      {
        return;
      }

      string guid = t.GUID.ToString("B");
      using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + guid, true))
      {
        if (key != null)
        {
          key.DeleteValue("DisplayName", false);
          key.DeleteValue("AppID", false);
        }
      }

      Registry.ClassesRoot.DeleteSubKeyTree("AppID\\" + attr.AppId, false);

      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_previewHandlers, true))
      {
        if (key != null)
        {
          key.DeleteValue(guid, false);
        }
      }

      foreach (string extension in attr.Extension.Split(';'))
      {
        Registry.ClassesRoot.DeleteSubKeyTree(extension + c_previewHandlerShellEx, false);
      }
    }

    [DllImport("user32.dll")]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    [DllImport("user32.dll")]
    private static extern IntPtr GetFocus();

  }

}
