/*
 * Registers a COM preview handler for .dwf and .dwfx files and shows the file in a
 * DwfWrapperControl inside the preview pane. When editing is enabled, the nested control also acts
 * as a named-pipe WCF client of a save service and hosts a dirty-state service, both addressed by
 * the parent window handle. Through these, another process can follow saves, read or set the dirty
 * flag and request a save. The outer class separately implements IDesignReviewPlotHelper by
 * forwarding each call to a lazily built DesignReviewPlotHelper, which owns its own
 * DwfWrapperControl rather than the one in the pane.
 */
using System;
using System.IO;

using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows.Forms;
using Connectivity.EDMDwfWrapper;
using Connectivity.Explorer.Document;
using Connectivity.PreviewHandler.Core;
using Connectivity.PreviewHandler.Utils;
using Microsoft.Win32;

namespace Connectivity.PreviewHandler
{
    /// <summary>
    /// This Guid is the same key under which IsAllowEdit reads its AllowEdit value, in
    /// Wow6432Node\CLSID.
    /// </summary>
    [Guid("C8BAF476-BC90-46ED-AB88-C1C066784DF2")]
    [ProgId("Connectivity.PreviewHandler.DwfPreviewer")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    [PreviewHandler("Autodesk Vault dwf/dwfx Previewer",
        ".dwf;.dwfx",
        "{AF6BF7B1-6567-4D3F-A0FA-D938C7D85A8A}")]
    public sealed class DwfPreviewer : FileBasedPreviewHandler, IDesignReviewPlotHelper, IDisposable
    {
        /// <summary>
        /// Returned by CreatePreviewHandlerControl. Load builds the viewer and, when editing is
        /// allowed, both pipe connections; Unload tears all of them down.
        /// </summary>
        private sealed class DwfPreviewHandlerControl : FileBasedPreviewHandlerControl
        {
            private DwfWrapperControl m_dwfWrapperControl;

            /// <summary>
            /// Proxy to the save service. It is null when editing is off or setup failed, and each
            /// save event handler checks for that.
            /// </summary>
            private IDwfWrapperSaveService m_dwfWrapperSaveService;

            /// <summary>
            /// Hosts DwfWrapperDirtyServiceHost, through which other processes query or change this
            /// viewer's dirty flag and ask it to save.
            /// </summary>
            private ServiceHost m_dwfWrapperDirtyServiceHost;

            /// <summary>
            /// Kept so Unload can abort it; the save service proxy is created from this factory.
            /// </summary>
            private ChannelFactory<IDwfWrapperSaveService> m_dwfWrapperSaveServiceChannelFactory;

            public override void Load(FileInfo file)
            {
                // Edit permission is read once per Load and decides both the viewer mode and
                // whether any pipe connection is made.
                bool allowEdit = IsAllowEdit();

                if (allowEdit)
                {
                    // The pipe address includes ParentHwnd, so each hosting window reaches its own
                    // save service.
                    m_dwfWrapperSaveService = GetDwfWrapperSaveService(ParentHwnd.ToString());
                }

                m_dwfWrapperControl = new DwfWrapperControl();
                // CreateViewer receives the edit flag before the control is added, docked and
                // pointed at the file.
                m_dwfWrapperControl.CreateViewer(allowEdit);

                Controls.Add(m_dwfWrapperControl);
                m_dwfWrapperControl.Dock = DockStyle.Fill;
                m_dwfWrapperControl.SourceFile = file.FullName;
                m_dwfWrapperControl.Visible = true;

                if (allowEdit)
                {
                    m_dwfWrapperControl.BeginSaveFile += DwfWrapperControl_BeginSaveFile;
                    m_dwfWrapperControl.SaveFileComplete += DwfWrapperControl_SaveFileComplete;
                    m_dwfWrapperControl.SaveFileFailed += DwfWrapperControl_SaveFileFailed;

                    // The dirty-state host is opened only after the three save handlers are
                    // attached.
                    OpenDwfWrapperDirtyServiceHost();
                } // if
            }

            public override void Unload()
            {
                try
                {
                    if (m_dwfWrapperDirtyServiceHost != null)
                    {
                        // The host is aborted, then closed. If anything in this try block throws,
                        // the exception is swallowed and the finally block still disposes the
                        // host.
                        m_dwfWrapperDirtyServiceHost.Abort();
                        m_dwfWrapperDirtyServiceHost.Close();
                    } // if

                    if (m_dwfWrapperSaveServiceChannelFactory != null)
                    {
                        // Aborting the factory closes the save service channel it made.
                        m_dwfWrapperSaveServiceChannelFactory.Abort();
                        // Nulling the field makes a repeated Unload skip the abort.
                        m_dwfWrapperSaveServiceChannelFactory = null;
                    } // if

                    if (m_dwfWrapperControl != null)
                    {
                        m_dwfWrapperControl.Visible = false;
                        m_dwfWrapperControl.SourceFile = string.Empty;
                        m_dwfWrapperControl.Dispose();
                    } // if
                } // try
                catch (Exception)
                {
                    // Continue
                } // catch
                finally
                {
                    // Runs even when an exception above was swallowed; nulling the field makes a
                    // repeated Unload skip both the abort and this dispose.
                    if (m_dwfWrapperDirtyServiceHost != null)
                    {
                        ((IDisposable)m_dwfWrapperDirtyServiceHost).Dispose();
                        m_dwfWrapperDirtyServiceHost = null;
                    } // if
                } // finally
            }

            /// <summary>
            /// Returns whether or not IC file can have it's contents updated / saved
            /// </summary>
            /// <returns></returns>
            private bool IsAllowEdit()
            {
                try
                {
                    // Editing is refused outside the NT platform or below major version 6, before
                    // the registry is read at all.
                    var windowsOS = Environment.OSVersion;
                    if (windowsOS.Platform != PlatformID.Win32NT ||
                        windowsOS.Version.Major < 6)
                    {
                        // XP
                        return false;
                    }

                    const string c_PreviewHandlerGuid = "{C8BAF476-BC90-46ED-AB88-C1C066784DF2}";

                    const string c_AllowEdit = "AllowEdit";

                    int allowEdit = 0;

                    // If the IC view control is added to an jalranix app, the following value is set to 1
                    // Otherwise, the default is 0 (which will catch jalranix dwf preview handler)
                    using (RegistryKey wow64ClsidKey = Registry.ClassesRoot.OpenSubKey("Wow6432Node\\CLSID"))
                    {
                        using (RegistryKey previewHandlerGuidKey = 
                            wow64ClsidKey.OpenSubKey(c_PreviewHandlerGuid))
                        {
                            // A missing Wow6432Node\CLSID key, missing GUID key, missing value or
                            // non-numeric text all throw, and the catch below turns that into
                            // false. For example, a value of "1" returns true and "0" returns
                            // false.
                            allowEdit = Int32.Parse(previewHandlerGuidKey.GetValue(c_AllowEdit).ToString());
                        } // using
                    } // using

                    return allowEdit != 0;
                } // try
                catch
                {
                    // Continue
                } // catch

                return false;
            }

            private void DwfWrapperControl_SaveFileFailed(object sender, SaveFileFailedEventArgs e)
            {
                try
                {
                    if (m_dwfWrapperSaveService != null)
                    {
                        // Reports the failure together with the viewer's current Dirty flag; any
                        // exception from the remote call is swallowed.
                        m_dwfWrapperSaveService.SaveDwfFileFailed(
                            e.FileName,
                            e.ReasonCode,
                            m_dwfWrapperControl.Dirty);
                    } // if
                } // try
                catch
                {
                    // Continue
                } // catch
            }

            private void DwfWrapperControl_SaveFileComplete(
                object sender,
                SaveFileCompleteEventArgs e)
            {
                try
                {
                    if (m_dwfWrapperSaveService != null)
                    {
                        m_dwfWrapperSaveService.SaveDwfFileComplete(e.FileName);
                    } // if
                } // try
                catch
                {
                    // Continue
                } // catch
            }

            private void DwfWrapperControl_BeginSaveFile(
                object sender,
                BeginSaveFileEventArgs e)
            {
                try
                {
                    if (m_dwfWrapperSaveService != null)
                    {
                        // Both fields of the reply overwrite the event args, so the service can
                        // change the target FileName or set Continue. If the service is absent or
                        // the call throws, the args keep their original values.
                        var result = m_dwfWrapperSaveService.BeginSaveDwfFile(
                            e.FileName,
                            m_dwfWrapperControl.Dirty);
                        e.FileName = result.FileName;
                        e.Continue = result.Continue;
                    } // if
                } // try
                catch
                {
                    // Continue
                } // catch
            }

            private IDwfWrapperSaveService GetDwfWrapperSaveService(string parentHwnd)
            {
                try
                {
                    // An empty handle string yields no client, which turns every save handler into
                    // a no-op.
                    if (string.IsNullOrEmpty(parentHwnd))
                    {
                        return null;
                    } // if
                    
                    var addressString = string.Format("net.pipe://localhost/JALRANIXDwfWrapperSave{0}", parentHwnd);
                    System.ServiceModel.Channels.Binding binding = new NetNamedPipeBinding();
                    EndpointAddress endPointAddress = new EndpointAddress(addressString);
                    // The factory is stored before the channel is created, so Unload can abort it
                    // even if CreateChannel throws.
                    m_dwfWrapperSaveServiceChannelFactory = new
                        ChannelFactory<IDwfWrapperSaveService>(binding);

                    // CreateChannel does not connect by itself; connection errors surface on the
                    // first call, inside the event handlers' own catch blocks.
                    return m_dwfWrapperSaveServiceChannelFactory.CreateChannel(endPointAddress);
                }
                catch
                {
                }

                return null;
            }

            private void OpenDwfWrapperDirtyServiceHost()
            {
                try
                {
                    const string c_Uri = "net.pipe://localhost/JALRANIXDwfWrapperDirty{0}";

                    var windowsOS = Environment.OSVersion;
                    // Repeats the platform check from IsAllowEdit and leaves the host unopened on
                    // older systems.
                    if (windowsOS.Platform != PlatformID.Win32NT ||
                        windowsOS.Version.Major < 6)
                    {
                        // XP
                        return;
                    }

                    DwfWrapperDirtyServiceHost dwfWrapperDirtyServiceHost = new DwfWrapperDirtyServiceHost();
                    var baseAddressUri = new Uri(string.Format(c_Uri, ParentHwnd));
                    // Passing an object makes it the single instance that serves every request,
                    // which the Single InstanceContextMode on DwfWrapperDirtyServiceHost permits;
                    // SingletonInstance below returns that same object.
                    m_dwfWrapperDirtyServiceHost = new ServiceHost(dwfWrapperDirtyServiceHost, baseAddressUri);
                    NetNamedPipeBinding binding = new NetNamedPipeBinding();
                    m_dwfWrapperDirtyServiceHost.AddServiceEndpoint(typeof(IDwfWrapperDirtyService), binding,
                        baseAddressUri);

                    // Handlers are attached only after Open. A request arriving in between gets
                    // false from GetDirty, and Save or SetDirty has no effect.
                    m_dwfWrapperDirtyServiceHost.Open();

                    var dwfWrapperDirtyServiceHostInstance =
                        m_dwfWrapperDirtyServiceHost.SingletonInstance as DwfWrapperDirtyServiceHost;
                    if (dwfWrapperDirtyServiceHostInstance != null)
                    {
                        dwfWrapperDirtyServiceHostInstance.OnGetDirty += DwfWrapperDirtyServiceHostInstance_OnGetDirty;
                        dwfWrapperDirtyServiceHostInstance.OnSetDirty += DwfWrapperDirtyServiceHostInstance_OnSetDirty;
                        dwfWrapperDirtyServiceHostInstance.OnSave += DwfWrapperDirtyServiceHostInstance_OnSave;
                    } // if
                }
                catch
                {
                    // Continue
                } // catch
            }

            private void DwfWrapperDirtyServiceHostInstance_OnSave(string fileName)
            {
                // Handles a remote Save request by passing the requested file name to the viewer's
                // Save.
                m_dwfWrapperControl.Save(true, fileName);
            }

            private void DwfWrapperDirtyServiceHostInstance_OnSetDirty(bool dirty)
            {
                m_dwfWrapperControl.Dirty = dirty;
            }

            private bool DwfWrapperDirtyServiceHostInstance_OnGetDirty()
            {
                return m_dwfWrapperControl.Dirty;
            }
        } // DwfPreviewHandlerControl

        public DwfPreviewer(){}

        private DesignReviewPlotHelper m_plotHelper;
        /// <summary>
        /// The helper is built on first use inside InvokeOnPreviewThread, so its DwfWrapperControl
        /// is created on that thread and its later calls marshal back there.
        /// </summary>
        private IDesignReviewPlotHelper PlotHelper
        {
            get
            {
                if (m_plotHelper == null)
                {
                    InvokeOnPreviewThread(() => m_plotHelper = new DesignReviewPlotHelper());
                }
                return m_plotHelper;
            }
        }

        protected override PreviewHandlerControl CreatePreviewHandlerControl()
        {
            return new DwfPreviewHandlerControl();
        }

        /// <summary>
        /// This member and those below only forward to PlotHelper, so whichever is called first
        /// creates the helper.
        /// </summary>
        public void SetDwfWrapperControlsExpressViewerControlSourcePath(string sourcePath)
        {
            PlotHelper.SetDwfWrapperControlsExpressViewerControlSourcePath(sourcePath);
        }

        public void WaitForPageLoaded()
        {
            PlotHelper.WaitForPageLoaded();
        }

        public void SetCurrentSection(string sectionTitle)
        {
            PlotHelper.SetCurrentSection(sectionTitle);
        }

        public void SetCurrentPage(string pageTitle)
        {
            PlotHelper.SetCurrentPage(pageTitle);
        }

        public string GetCurrentSectionTypeName()
        {
            return PlotHelper.GetCurrentSectionTypeName();
        }

        public void GetViewRect(out double left, out double bottom, out double right, out double top)
        {
            PlotHelper.GetViewRect(out left, out bottom, out right, out top);
        }

        public void SetViewRect(double left, double bottom, double right, double top)
        {
            PlotHelper.SetViewRect(left, bottom, right, top);
        }

        public void ApplyColorSetting_RestoreColors()
        {
            PlotHelper.ApplyColorSetting_RestoreColors();
        }

        public void ApplyColorSetting_BlackAndWhite()
        {
            PlotHelper.ApplyColorSetting_BlackAndWhite();
        }

        public void ApplyColorSetting_ClearScale()
        {
            PlotHelper.ApplyColorSetting_ClearScale();
        }

        public void SetPaperColorToWhite()
        {
            PlotHelper.SetPaperColorToWhite();
        }

        /// <summary>
        /// The rectangle parameters keep the helper's left, right, bottom, top order.
        /// </summary>
        public void Print(
            string fullFilename,
            double left, double right, double bottom, double top,
            double width, double height,
            bool is3dFile,
            string printPaperName, string device, int orientation,
            short numCopies,
            bool blackAndWhite
            )
        {
            PlotHelper.Print(fullFilename,
                left, right, bottom, top, width, height, is3dFile,
                printPaperName, device, orientation, numCopies, blackAndWhite);
        }

        public void SaveToBitmap(string bitmapFullPath, int width, int height)
        {
            PlotHelper.SaveToBitmap(bitmapFullPath, width, height);
        }

        /// <summary>
        /// Clearing m_plotHelper lets a later call create a fresh helper.
        /// </summary>
        public void Dispose()
        {
            PlotHelper.Dispose();
            m_plotHelper = null;
        }
    }
}
