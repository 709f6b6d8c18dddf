/*
 * Drives a hidden DwfWrapperControl's viewer for plotting: choosing section and page, reading or
 * setting the view rectangle, switching color modes, printing to a named printer and rendering to
 * a bitmap. Each public method forwards to a private twin whose name ends in an underscore. It
 * does this through InvokeIfRequired, which marshals onto the thread that created the control when
 * the caller is on another one. The constructor fetches the composite viewer and its page viewer
 * once, and every later call shares these two interfaces. Navigation and output act on whatever
 * document the viewer holds after SourcePath is set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Connectivity.EDMDwfWrapper;
using Interop.AdCommon;
using Interop.ECompositeViewer;
using Interop.EPlotModel;
using Interop.EPlotViewer;
using PrintUtil;

namespace Connectivity.PreviewHandler
{
    /// <summary>
    /// Provide abstraction for SED/Print pages/section using interop to ExpressViewerControl which must be guaranteed to be initialized on a
    /// STA COM Apartment 
    /// </summary>
    internal partial class DesignReviewPlotHelper : IDesignReviewPlotHelper, IDisposable
    {
        #region Constants
        /// <summary>
        /// Milliseconds to sleep between retries in WaitForPageLoaded.
        /// </summary>
        private const int c_waitForPageToLoadSleepTime = 250;
        #endregion

        #region Member Data
        readonly IAdPageViewer2 m_iAdPageViewer;
        readonly IAdECompositeViewer m_iAdECompositeViewer;
        /// <summary>
        /// Created in the constructor on the calling thread; every InvokeIfRequired call marshals
        /// back to that thread.
        /// </summary>
        private readonly DwfWrapperControl m_dwfWrapperControl;
        #endregion
        #region ctor
        public DesignReviewPlotHelper()
        {
            m_dwfWrapperControl = new DwfWrapperControl();
            // Both casts happen once here, so a DocumentHandler that is not an IAdPageViewer2
            // throws InvalidCastException and no helper is built.
            m_iAdECompositeViewer = (IAdECompositeViewer)m_dwfWrapperControl.ExpressViewerControl.ECompositeViewer;
            m_iAdPageViewer = (IAdPageViewer2)m_iAdECompositeViewer.DocumentHandler;
            // Paper and markups are turned off before any page is used, so later views, prints and
            // bitmaps start with both hidden.
            if (m_iAdPageViewer.PaperVisible)
            {
                m_iAdPageViewer.PaperVisible = false;
            }

            m_iAdPageViewer.MarkupsVisible = false;
        }
        #endregion

        #region IDesignReviewPlotHelper Members
        /// <summary>
        /// Disposal is marshaled like every other call because a WinForms control is disposed from
        /// the thread that created it.
        /// </summary>
        public void Dispose()
        {
            InvokeIfRequired(Dispose_);
        }

        private void Dispose_()
        {
            m_dwfWrapperControl.Dispose();
        }

        public void SetDwfWrapperControlsExpressViewerControlSourcePath(string sourcePath)
        {
            InvokeIfRequired(() => SetDwfWrapperControlsExpressViewerControlSourcePath_(sourcePath));
        }

        private void SetDwfWrapperControlsExpressViewerControlSourcePath_(string sourcePath)
        {
            m_dwfWrapperControl.ExpressViewerControl.SourcePath = sourcePath;
        }

        public void WaitForPageLoaded()
        {
            InvokeIfRequired(WaitForPageLoaded_);
        }

        private void WaitForPageLoaded_()
        {
            WaitForPageLoaded(m_iAdPageViewer);
        }

        public void SetCurrentSection(string sectionTitle)
        {
            InvokeIfRequired(() => SetCurrentSection_(sectionTitle));
        }

        /// <summary>
        /// The section is reassigned only when the current title differs. Titles are compared with
        /// String.CompareTo, which is culture-sensitive, and count as equal when it returns 0. A
        /// null sectionTitle matches nothing and ends in the exception below.
        /// </summary>
        private void SetCurrentSection_(string sectionTitle)
        {
            var current = CurrentSection;
            if (current != null)
            {
                if (DoesSectionTitleMatch(current, sectionTitle))
                {
                    return;
                }
            }

            // When several sections share a title, the first one in Sections wins.
            var sectionFound = Sections.FirstOrDefault(s => DoesSectionTitleMatch(s, sectionTitle));
            if (sectionFound == null)
            {
                throw new InvalidOperationException("No section matching sectionTitle");
            }

            CurrentSection = sectionFound;
        }

        public void SetCurrentPage(string pageTitle)
        {
            InvokeIfRequired(() => SetCurrentPage_(pageTitle));
        }

        /// <summary>
        /// Follows the same flow as SetCurrentSection_, but searches Pages and compares each page's
        /// Name instead of a Title.
        /// </summary>
        private void SetCurrentPage_(string pageTitle)
        {
            var current = CurrentPage;
            if (current != null)
            {
                if (DoesPageTitleMatch(current, pageTitle))
                {
                    return;
                }
            }

            var pageFound = Pages.FirstOrDefault(p => DoesPageTitleMatch(p, pageTitle));
            if (pageFound == null)
            {
                throw new InvalidOperationException("No page matching pageTitle");
            }

            CurrentPage = pageFound;
        }

        public string GetCurrentSectionTypeName()
        {
            return InvokeIfRequired(GetCurrentSectionTypeName_);
        }

        /// <summary>
        /// Throws NullReferenceException when no section is current, and InvalidCastException if
        /// SectionType is not an IAdSectionType.
        /// </summary>
        private string GetCurrentSectionTypeName_()
        {
            return ((IAdSectionType)CurrentSection.SectionType).Name;
        }

        /// <summary>
        /// Control.Invoke cannot bind out parameters directly, so GetViewRect passes this delegate
        /// with an object array that carries the four values.
        /// </summary>
        private delegate void GetViewRectDelegate(out double left, out double bottom, out double right, out double top);

        public void GetViewRect(out double left, out double bottom, out double right, out double top)
        {
            if (m_dwfWrapperControl.InvokeRequired)
            {
                // The slots are pre-filled with boxed 0.0, so each unboxing cast below always has
                // a double to read; the results are read back from these slots after Invoke
                // returns.
                object[] result = new object[] { 0.0, 0.0, 0.0, 0.0 };
                m_dwfWrapperControl.Invoke(new GetViewRectDelegate(GetViewRect_), result);

                left = (double)result[0];
                bottom = (double)result[1];
                right = (double)result[2];
                top = (double)result[3];
            }
            else
            {
                GetViewRect_(out left, out bottom, out right, out top);
            }
        }

        private void GetViewRect_(out double left, out double bottom, out double right, out double top)
        {
            // All four edges are read from one View object fetched once.
            IAdPageView view = PageView;
            left = view.Left;
            bottom = view.Bottom;
            right = view.Right;
            top = view.Top;
        }

        public void SetViewRect(double left, double bottom, double right, double top)
        {
            InvokeIfRequired(() => SetViewRect_(left, bottom, right, top));
        }

        /// <summary>
        /// SetView and GetViewRect both use the order left, bottom, right, top, so a rectangle read
        /// by GetViewRect can be passed straight back here.
        /// </summary>
        private void SetViewRect_(double left, double bottom, double right, double top)
        {
            m_iAdPageViewer.SetView(left, bottom, right, top);
        }

        public void ApplyColorSetting_RestoreColors()
        {
            InvokeIfRequired(ApplyColorSetting_RestoreColors_);
        }

        private void ApplyColorSetting_RestoreColors_()
        {
            m_iAdPageViewer.RestoreColors();
        }

        public void ApplyColorSetting_BlackAndWhite()
        {
            InvokeIfRequired(ApplyColorSetting_BlackAndWhite_);
        }

        private void ApplyColorSetting_BlackAndWhite_()
        {
            m_iAdPageViewer.SetBlackAndWhite();
        }

        public void ApplyColorSetting_ClearScale()
        {
            InvokeIfRequired(ApplyColorSetting_ClearScale_);
        }

        private void ApplyColorSetting_ClearScale_()
        {
            m_iAdPageViewer.SetClearScale();
        }

        public void SetPaperColorToWhite()
        {
            InvokeIfRequired(SetPaperColorToWhite_);
        }

        private void SetPaperColorToWhite_()
        {
            m_iAdPageViewer.PaperColor = 0x00FFFFFFu;
        }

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
            // Print takes its rectangle as left, right, bottom, top, unlike SetViewRect; Print_
            // reorders it to left, bottom, right, top for PrintEx.
            InvokeIfRequired(() => Print_(fullFilename,
                left, right, bottom, top, width, height, is3dFile,
                printPaperName, device, orientation,
                numCopies, blackAndWhite));
        }

        private void Print_(
            string fullFilename,
            double left, double right, double bottom, double top,
            double width, double height,
            bool is3dFile,
            string printPaperName, string device, int orientation,
            short numCopies,
            bool blackAndWhite
            )
        {
            // printer info
            PrintInfo printInfo = new PrintInfo();
            // The device name must equal a printer name under CompareTo; when no printer matches,
            // nothing is printed and no error is raised.
            Printer printer = printInfo.printers().FirstOrDefault(p => (p.name().CompareTo(device) == 0));
            if (printer == null)
            {
                return;
            } // if

            // printer paper size (this call to papers() is necessary to expose correct
            // paper sizes, e.g. ISO paper sizes)
            var printerPapers = printer.papers();
            // Unlike the printer lookup, a paper name with no match throws
            // InvalidOperationException from First.
            Paper paper = printerPapers.First(p => (p.ToString().CompareTo(printPaperName) == 0));
            // The orientation is set on the paper before the device context is created from it.
            paper.setOrientation(orientation);

            // device context
            DeviceContext dc = printer.createDC(paper, numCopies, false); 
            // PrintEx takes the device context handle as an int, so the value from asLong is
            // converted through IntPtr.
            int hdc = ((IntPtr)dc.asLong()).ToInt32();

            // StartDocW receives fullFilename; one page is opened before drawing and closed with
            // EndPage before EndDoc.
            dc.StartDocW(fullFilename);                    
            dc.StartPage();
            
            // print
            if (!is3dFile)
            {
                // 2D files print the caller's view rectangle.
                m_iAdPageViewer.PrintEx(hdc, left, bottom, right, top, blackAndWhite);
            }
            else
            {
                // 3D files ignore the rectangle and print from the origin to width by height; for
                // example, width 800 and height 600 pass 0, 0, 800, 600.
                m_iAdPageViewer.PrintEx(hdc, 0, 0, width, height, blackAndWhite);
            }

            dc.EndPage();
            dc.EndDoc();
        }

        public void SaveToBitmap(string bitmapFullPath, int width, int height)
        {
            InvokeIfRequired(() => SaveToBitmap_(bitmapFullPath, width, height));
        }

        private void SaveToBitmap_(string bitmapFullPath, int width, int height)
        {
            // The bitmap has the requested pixel size, and DrawToDC fills its whole area, for
            // example 1024 by 768.
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    // The Graphics object must not be used while its HDC is held, so the handle is
                    // released right after DrawToDC and before the bitmap is saved.
                    var hdc = graphics.GetHdc();
                    m_iAdPageViewer.DrawToDC(hdc.ToInt32(), 0, 0, bitmap.Width, bitmap.Height);
                    graphics.ReleaseHdc(hdc);
                }
                // The file is always written in BMP format, whatever extension bitmapFullPath has.
                bitmap.Save(bitmapFullPath, ImageFormat.Bmp);
            } // using
        }
        #endregion

        #region Property Helpers
        private IAdPageView PageView
        {
            get { return (IAdPageView)m_iAdPageViewer.View; }
        }

        private IAdSection CurrentSection
        {
            get { return (IAdSection)m_iAdECompositeViewer.Section; }
            set { m_iAdECompositeViewer.Section = value; }
        }
        
        private IAdPage CurrentPage
        {
            get { return (IAdPage)m_iAdPageViewer.Page; }
            set { m_iAdPageViewer.Page = value; }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Uses culture-sensitive CompareTo; a null Title on the section throws
        /// NullReferenceException.
        /// </summary>
        private static bool DoesSectionTitleMatch(IAdSection section, string title)
        {
            return section.Title.CompareTo(title) == 0;
        }

        private static bool DoesPageTitleMatch(IAdPage page, string title)
        {
            return page.Name.CompareTo(title) == 0;
        }

        /// <summary>
        /// A null viewer throws InvalidOperationException, and an already loaded page returns
        /// without calling the viewer's own wait.
        /// </summary>
        private void WaitForPageLoaded(IAdPageViewer2 view)
        {
            if (view == null)
            {
                throw new InvalidOperationException("view");
            }

            if (view.PageLoaded)
            {
                return;
            }

            // Each round calls the viewer's blocking WaitForPageLoaded, checks PageLoaded again,
            // and sleeps 250 ms if the page is still not loaded; there is no timeout.
            while (true)
            {
                view.WaitForPageLoaded();
                if (view.PageLoaded)
                {
                    return;
                }
                Thread.Sleep(c_waitForPageToLoadSleepTime);
            }
        }

        /// <summary>
        /// Wrapping the action in a Func&lt;bool&gt; lets both overloads share one marshaling path;
        /// the true result is discarded.
        /// </summary>
        private void InvokeIfRequired(Action a)
        {
            Func<bool> f = () =>
            {
                a();
                return true;
            };
            InvokeIfRequired(f);
        }

        /// <summary>
        /// Control.Invoke runs f synchronously on the control's creating thread and returns the
        /// result as object, hence the cast; on that thread already, f runs directly. Either way,
        /// exceptions from f reach the caller.
        /// </summary>
        private TResult InvokeIfRequired<TResult>(Func<TResult> f)
        {
            if (m_dwfWrapperControl.InvokeRequired)
            {
                return (TResult)m_dwfWrapperControl.Invoke(f);
            }

            return f();
        }
        #endregion
    }
}
