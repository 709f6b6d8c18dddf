/*
 * Runs a DwfPreviewer in one of two modes, chosen by the number of arguments. In preview mode it
 * drives the previewer only through the shell's COM interfaces: it hands over the file, gives it
 * the form's window and bounds, shows the preview, and then keeps the bounds in step with the form
 * until closing unloads it. In automation mode it calls the plot-helper members in a fixed order:
 * load, wait, pick the section and page, narrow the view, set colours, save the bitmap, optionally
 * print, then dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.PreviewHandler;
using Connectivity.PreviewHandler.COMInterop;

namespace PreviewHost
{
    /// <summary>
    /// Does the part of the programs that load DwfPreviewer: "PreviewHost FILE" is the system's
    /// preview host, showing FILE in a form; "PreviewHost FILE SECTION PAGE BITMAP [PRINTER PAPER]"
    /// is an automation client, printing a line per step.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms and the COM preview interfaces expect the main thread to be a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // Exactly one argument shows the preview, and four or six run automation; any
                // other count, such as five, prints the usage line and exits with 2.
                if (args.Length == 1)
                {
                    Preview(args[0]);
                }
                else if (args.Length == 4 || args.Length == 6)
                {
                    Automate(args);
                }
                else
                {
                    Console.Error.WriteLine("usage: PreviewHost FILE [SECTION PAGE BITMAP [PRINTER PAPER]]");
                    return 2;
                } // if
                return 0;
            } // try
            catch (Exception ex)
            {
                // An exception from either mode ends the run with its message alone and exit code
                // 1.
                Console.Error.WriteLine(ex.Message);
                return 1;
            } // catch
        }

        private static void Preview(string file)
        {
            Form form = new Form();
            form.Text = file;
            form.ClientSize = new Size(640, 480);

            DwfPreviewer previewer = new DwfPreviewer();
            IPreviewHandler handler = previewer;
            ((IInitializeWithFile)previewer).Initialize(file, 0);
            RECT rect = ClientRect(form);
            // The form is a control in this process, so PreviewHandler.SetWindow adds the preview
            // control to the form's Controls instead of calling SetParent.
            handler.SetWindow(form.Handle, ref rect);
            handler.DoPreview();

            // SetRect only moves the control, so without this handler the preview would keep the
            // 640x480 bounds it got at start.
            form.Resize += delegate
            {
                RECT bounds = ClientRect(form);
                handler.SetRect(ref bounds);
            };
            form.FormClosed += delegate { handler.Unload(); };
            Application.Run(form);
        }

        /// <summary>
        /// Left and top stay 0 because the preview is placed in the form's client coordinates; a
        /// 640x480 client area gives {0, 0, 640, 480}.
        /// </summary>
        private static RECT ClientRect(Form form)
        {
            RECT rect = new RECT();
            rect.right = form.ClientSize.Width;
            rect.bottom = form.ClientSize.Height;
            return rect;
        }

        private static void Automate(string[] args)
        {
            double left, bottom, right, top;
            DwfPreviewer previewer = new DwfPreviewer();
            previewer.SetDwfWrapperControlsExpressViewerControlSourcePath(args[0]);
            Console.WriteLine("opened {0}", args[0]);
            // The section and page are picked only after the document has loaded.
            previewer.WaitForPageLoaded();
            Console.WriteLine("page loaded");
            previewer.SetCurrentSection(args[1]);
            Console.WriteLine("section {0}", args[1]);
            previewer.SetCurrentPage(args[2]);
            Console.WriteLine("page {0}", args[2]);
            Console.WriteLine("section type {0}", previewer.GetCurrentSectionTypeName());
            previewer.GetViewRect(out left, out bottom, out right, out top);
            Console.WriteLine("view {0} {1} {2} {3}", left, bottom, right, top);
            // Keeps the lower-left quarter of the view: a view of 0 0 800 600 becomes 0 0 400 300.
            previewer.SetViewRect(left, bottom, (left + right) / 2, (bottom + top) / 2);
            // The view is read back so that the printed region is the one the viewer actually
            // took.
            previewer.GetViewRect(out left, out bottom, out right, out top);
            Console.WriteLine("view set to {0} {1} {2} {3}", left, bottom, right, top);
            previewer.ApplyColorSetting_BlackAndWhite();
            Console.WriteLine("black and white");
            previewer.SetPaperColorToWhite();
            Console.WriteLine("white paper");
            previewer.SaveToBitmap(args[3], 400, 300);
            Console.WriteLine("bitmap {0}", args[3]);
            if (args.Length == 6)
            {
                // The region goes in as left, right, bottom, top, which is not the order
                // GetViewRect uses. The printer is args[4] and the paper is args[5]; the call asks
                // for one copy in black and white.
                previewer.Print(args[0], left, right, bottom, top, 0, 0, false, args[5], args[4], 1, 1, true);
                Console.WriteLine("printed to {0} on {1}", args[4], args[5]);
            } // if
            previewer.Dispose();
            Console.WriteLine("disposed");
        }
    }
}
