// Stand-in for the viewer control, a renderer that can't be had here. It reads the sections that
// a DWF package's manifest.xml lists and paints the file's name, the current section's title and
// the colour mode, not the drawing. DrawToDC paints nothing: under Mono the hdc handed in is not a
// device context this code can reach. PrintEx writes a line into the stand-in printer's job.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Interop.AdCommon;
using Interop.EPlotModel;
using Interop.EPlotViewer;
using PrintUtil;

namespace Interop.ECompositeViewer
{
    public class ExpressViewerControl : Control, IAdECompositeViewer, IAdPageViewer2
    {
        private readonly List<Sheet> m_sections = new List<Sheet>();
        private string m_sourcePath = string.Empty;
        private byte[] m_document;
        private Sheet m_current;
        private bool m_paperVisible = true;
        private bool m_markupsVisible = true;
        private uint m_paperColor = 0x00FFFFFFu;
        private string m_colorMode = "Colors";
        private IAdPageView m_view;

        public ExpressViewerControl()
        {
            ResizeRedraw = true;
        }

        /// <summary>
        /// Reads the file; its first section is current. An empty path unloads it.
        /// </summary>
        public string SourcePath
        {
            get
            {
                return m_sourcePath;
            }
            set
            {
                m_sourcePath = value ?? string.Empty;
                m_document = m_sourcePath.Length == 0 ? null : File.ReadAllBytes(m_sourcePath);
                m_sections.Clear();
                if (m_document != null)
                {
                    ReadSections();
                } // if
                m_current = m_sections.FirstOrDefault();
                Invalidate();
            }
        }

        public object ECompositeViewer
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Writes the loaded file's bytes to fileName.
        /// </summary>
        public void SaveAs(string fileName)
        {
            if (m_document == null)
            {
                throw new InvalidOperationException("No document is loaded");
            } // if
            // This stub writes back the bytes it read at load time unchanged, whereas the viewer
            // control saves the document it holds.
            File.WriteAllBytes(fileName, m_document);
        }

        public object DocumentHandler
        {
            get
            {
                return this;
            }
        }

        public object Section
        {
            get
            {
                return m_current;
            }
            set
            {
                m_current = (Sheet)value;
                Invalidate();
            }
        }

        public object Sections
        {
            get
            {
                return m_sections;
            }
        }

        public object Page
        {
            get
            {
                return m_current;
            }
            set
            {
                Section = value;
            }
        }

        public object Pages
        {
            get
            {
                return m_sections;
            }
        }

        public bool PaperVisible
        {
            get
            {
                return m_paperVisible;
            }
            set
            {
                m_paperVisible = value;
                Invalidate();
            }
        }

        public bool MarkupsVisible
        {
            get
            {
                return m_markupsVisible;
            }
            // In this stub the flag is only stored, because no markups are ever drawn; the viewer
            // control shows or hides markups by it.
            set
            {
                m_markupsVisible = value;
            }
        }

        public bool PageLoaded
        {
            get
            {
                return m_document != null;
            }
        }

        /// <summary>
        /// Returns at once in this stub, since SourcePath has read the whole file before it
        /// returns; the viewer control's method waits until the page is loaded.
        /// </summary>
        public void WaitForPageLoaded()
        {
        }

        /// <summary>
        /// The rectangle SetView set, else the client rectangle.
        /// </summary>
        public object View
        {
            get
            {
                return m_view ?? new PageView(0, 0, ClientSize.Width, ClientSize.Height);
            }
        }

        public void SetView(double left, double bottom, double right, double top)
        {
            m_view = new PageView(left, bottom, right, top);
        }

        public void RestoreColors()
        {
            SetColorMode("Colors");
        }

        public void SetBlackAndWhite()
        {
            SetColorMode("BlackAndWhite");
        }

        public void SetClearScale()
        {
            SetColorMode("ClearScale");
        }

        /// <summary>
        /// A COLORREF (0x00BBGGRR).
        /// </summary>
        public uint PaperColor
        {
            get
            {
                return m_paperColor;
            }
            set
            {
                m_paperColor = value;
                Invalidate();
            }
        }

        public void PrintEx(int hdc, double left, double bottom, double right, double top, bool blackAndWhite)
        {
            DeviceContext.FromHandle(hdc).Write(string.Format(CultureInfo.InvariantCulture,
                "PrintEx region {0} {1} {2} {3} blackAndWhite {4} colors {5} paper {6:X8} section {7}",
                left, bottom, right, top, blackAndWhite, m_colorMode, m_paperColor, m_current == null ? string.Empty : m_current.Title));
        }

        public void DrawToDC(int hdc, int x, int y, int width, int height)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_paperVisible)
            {
                e.Graphics.Clear(ColorTranslator.FromWin32((int)m_paperColor));
            } // if
            string text = string.Format("{0}\n{1}\n{2}", Path.GetFileName(m_sourcePath), m_current == null ? string.Empty : m_current.Title, m_colorMode);
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            base.OnPaint(e);
        }

        /// <summary>
        /// A DWF package is a zip whose manifest.xml lists the sections; any other file has none.
        /// </summary>
        private void ReadSections()
        {
            try
            {
                using (ZipArchive package = new ZipArchive(new MemoryStream(m_document)))
                {
                    ZipArchiveEntry manifest = package.GetEntry("manifest.xml");
                    if (manifest == null)
                    {
                        return;
                    } // if

                    using (Stream stream = manifest.Open())
                    {
                        foreach (XElement section in XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "Section"))
                        {
                            m_sections.Add(new Sheet((string)section.Attribute("title"), (string)section.Attribute("type")));
                        } // foreach
                    } // using
                } // using
            } // try
            catch (Exception ex) when (ex is InvalidDataException || ex is XmlException)
            {
                // Not a DWF package: no sections.
            } // catch
        }

        private void SetColorMode(string colorMode)
        {
            m_colorMode = colorMode;
            Invalidate();
        }

        /// <summary>
        /// A section of the file, with its one page named by its title.
        /// </summary>
        private sealed class Sheet : IAdSection, IAdSectionType, IAdPage
        {
            private readonly string m_title;
            private readonly string m_type;

            public Sheet(string title, string type)
            {
                m_title = title;
                m_type = type;
            }

            public string Title
            {
                get
                {
                    return m_title;
                }
            }

            public object SectionType
            {
                get
                {
                    return this;
                }
            }

            string IAdSectionType.Name
            {
                get
                {
                    return m_type;
                }
            }

            string IAdPage.Name
            {
                get
                {
                    return m_title;
                }
            }
        }

        private sealed class PageView : IAdPageView
        {
            private readonly double m_left;
            private readonly double m_bottom;
            private readonly double m_right;
            private readonly double m_top;

            public PageView(double left, double bottom, double right, double top)
            {
                m_left = left;
                m_bottom = bottom;
                m_right = right;
                m_top = top;
            }

            public double Left
            {
                get
                {
                    return m_left;
                }
            }

            public double Bottom
            {
                get
                {
                    return m_bottom;
                }
            }

            public double Right
            {
                get
                {
                    return m_right;
                }
            }

            public double Top
            {
                get
                {
                    return m_top;
                }
            }
        }
    }
}
