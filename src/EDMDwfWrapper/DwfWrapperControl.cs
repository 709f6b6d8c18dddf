using System;
using System.Windows.Forms;
using Interop.ECompositeViewer;

namespace Connectivity.EDMDwfWrapper
{
    /// <summary>
    /// Hosts the viewer control, and saves the open document with events that let a host redirect
    /// or cancel the save and learn how it ended.
    /// </summary>
    public class DwfWrapperControl : UserControl
    {
        /// <summary>
        /// The reason code of a save refused by a view-only viewer (E_ACCESSDENIED).
        /// </summary>
        private const int c_accessDenied = unchecked((int)0x80070005);

        private ExpressViewerControl m_expressViewerControl;
        private bool m_allowEdit;
        private bool m_dirty;

        public event EventHandler<BeginSaveFileEventArgs> BeginSaveFile;
        public event EventHandler<SaveFileCompleteEventArgs> SaveFileComplete;
        public event EventHandler<SaveFileFailedEventArgs> SaveFileFailed;

        /// <summary>
        /// Starts with a view-only viewer.
        /// </summary>
        public DwfWrapperControl()
        {
            CreateViewer(false);
        }

        /// <summary>
        /// Replaces the viewer with a new one that fills the control; only one made with allowEdit
        /// saves.
        /// </summary>
        public void CreateViewer(bool allowEdit)
        {
            if (m_expressViewerControl != null)
            {
                Controls.Remove(m_expressViewerControl);
                m_expressViewerControl.Dispose();
            } // if

            m_allowEdit = allowEdit;
            m_expressViewerControl = new ExpressViewerControl();
            m_expressViewerControl.Dock = DockStyle.Fill;
            Controls.Add(m_expressViewerControl);
        }

        public ExpressViewerControl ExpressViewerControl
        {
            get
            {
                return m_expressViewerControl;
            }
        }

        /// <summary>
        /// The file the viewer shows; an empty path unloads it.
        /// </summary>
        public string SourceFile
        {
            get
            {
                return m_expressViewerControl.SourcePath;
            }
            set
            {
                m_expressViewerControl.SourcePath = value;
            }
        }

        /// <summary>
        /// Whether the document has unsaved changes; a successful save clears it.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return m_dirty;
            }
            set
            {
                m_dirty = value;
            }
        }

        /// <summary>
        /// Saves the open document to fileName, or where a BeginSaveFile handler redirects it. Without
        /// force, a document that is not dirty is left alone.
        /// </summary>
        public void Save(bool force, string fileName)
        {
            if (!force && !m_dirty)
            {
                return;
            } // if

            BeginSaveFileEventArgs begin = new BeginSaveFileEventArgs(fileName);
            if (BeginSaveFile != null)
            {
                BeginSaveFile(this, begin);
            } // if

            if (!begin.Continue)
            {
                return;
            } // if

            int reasonCode = c_accessDenied;
            if (m_allowEdit)
            {
                try
                {
                    m_expressViewerControl.SaveAs(begin.FileName);
                    m_dirty = false;
                    if (SaveFileComplete != null)
                    {
                        SaveFileComplete(this, new SaveFileCompleteEventArgs(begin.FileName));
                    } // if
                    return;
                } // try
                catch (Exception ex)
                {
                    reasonCode = ex.HResult;
                } // catch
            } // if

            if (SaveFileFailed != null)
            {
                SaveFileFailed(this, new SaveFileFailedEventArgs(begin.FileName, reasonCode));
            } // if
        }
    }
}
