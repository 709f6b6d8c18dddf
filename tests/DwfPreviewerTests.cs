using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Connectivity.EDMDwfWrapper;
using Connectivity.PreviewHandler.COMInterop;
using Connectivity.PreviewHandler.Utils;
using Microsoft.Win32;
using Xunit;

namespace Connectivity.PreviewHandler.Tests
{
    public class DwfPreviewerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and files.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string m_file;

        /// <summary>
        /// A DWF package of two sections, "Sheet 1" (ePlot) and "Model" (eModel).
        /// </summary>
        public DwfPreviewerTests()
        {
            Directory.CreateDirectory(m_folder);
            m_file = Path.Combine(m_folder, "sample.dwf");
            // The writer is disposed before the archive, so the manifest is flushed and the zip is
            // complete before any test opens it.
            using (ZipArchive zip = ZipFile.Open(m_file, ZipArchiveMode.Create))
            using (StreamWriter manifest = new StreamWriter(zip.CreateEntry("manifest.xml").Open(), Encoding.UTF8))
            {
                // Section order matters: "Sheet 1" (ePlot) comes first and is the section current
                // after loading.
                manifest.Write("<dwf:Manifest xmlns:dwf='urn:dwf'><dwf:Sections>" +
                    "<dwf:Section title='Sheet 1' type='ePlot'/><dwf:Section title='Model' type='eModel'/>" +
                    "</dwf:Sections></dwf:Manifest>");
            }
        }

        public void Dispose()
        {
            // The variable is process-wide; clearing it sends later PrintInfo lookups back to the
            // default spool folder.
            Environment.SetEnvironmentVariable("PRINTUTIL_SPOOL", null);
            // The recursive delete also removes saved copies, printer folders and their job files.
            Directory.Delete(m_folder, true);
        }

        private DwfPreviewer Open()
        {
            DwfPreviewer previewer = new DwfPreviewer();
            previewer.SetDwfWrapperControlsExpressViewerControlSourcePath(m_file);
            previewer.WaitForPageLoaded();
            return previewer;
        }

        /// <summary>
        /// A stand-in printer: a folder in the spool folder.
        /// </summary>
        private string MakePrinter(string name)
        {
            // PrintInfo.printers reads this variable and makes one printer per subfolder, named by
            // the folder name; sample.dwf is a file, so GetDirectories skips it. The full path is
            // returned so tests can list the job files.
            Environment.SetEnvironmentVariable("PRINTUTIL_SPOOL", m_folder);
            return Directory.CreateDirectory(Path.Combine(m_folder, name)).FullName;
        }

        private static DwfWrapperControl FindWrapper(Control control)
        {
            // Depth-first search that returns the control itself if it is a wrapper, else the
            // first match among its children, else null. For Form → host → wrapper it returns the
            // wrapper.
            return control as DwfWrapperControl ?? control.Controls.Cast<Control>().Select(FindWrapper).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void RegisterWritesThePreviewHandlerKeysAndUnregisterRemovesThem()
        {
            Type type = typeof(DwfPreviewer);
            PreviewHandlerAttribute attribute = (PreviewHandlerAttribute)Attribute.GetCustomAttribute(type, typeof(PreviewHandlerAttribute));
            // The "B" format gives the braced GUID form used in the registry key names.
            string guid = type.GUID.ToString("B");
            string clsid = @"HKEY_CLASSES_ROOT\CLSID\" + guid;
            string appId = @"HKEY_CLASSES_ROOT\AppID\" + attribute.AppId;
            string handlers = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers";
            string[] shellEx = { @"HKEY_CLASSES_ROOT\.dwf\shellex\{8895B1C6-B41F-4C1C-A562-0D564250836F}", @"HKEY_CLASSES_ROOT\.dwfx\shellex\{8895B1C6-B41F-4C1C-A562-0D564250836F}" };

            Core.PreviewHandler.Register(type);
            Assert.Equal(attribute.Name, Registry.GetValue(clsid, "DisplayName", null));
            Assert.Equal(attribute.AppId, Registry.GetValue(clsid, "AppID", null));
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"AppID\" + attribute.AppId))
            {
                Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("DllSurrogate"));
                // DoNotExpandEnvironmentNames returns the stored string; without it GetValue would
                // return the expanded path.
                Assert.Equal(@"%SystemRoot%\prevhost.exe", key.GetValue("DllSurrogate", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            Assert.Equal(attribute.Name, Registry.GetValue(handlers, guid, null));
            Assert.All(shellEx, key => Assert.Equal(guid, Registry.GetValue(key, "", null)));

            Core.PreviewHandler.Unregister(type);
            // A second Unregister, with the keys already gone, must not throw.
            Core.PreviewHandler.Unregister(type);
            // With a null default, Registry.GetValue yields null whether the value or its whole
            // key is missing.
            Assert.Null(Registry.GetValue(clsid, "DisplayName", null));
            Assert.Null(Registry.GetValue(clsid, "AppID", null));
            Assert.Null(Registry.GetValue(appId, "DllSurrogate", null));
            Assert.Null(Registry.GetValue(handlers, guid, null));
            Assert.All(shellEx, key => Assert.Null(Registry.GetValue(key, "", null)));
        }

        [Fact]
        public void PreviewShowsTheFileInTheHostWindowUntilUnload()
        {
            using (Form form = new Form())
            {
                DwfPreviewer previewer = new DwfPreviewer();
                IPreviewHandler handler = previewer;
                ((IInitializeWithFile)previewer).Initialize(m_file, 0);
                // left and top default to 0, so the expected bounds are (0, 0, 320, 240).
                RECT rect = new RECT { right = 320, bottom = 240 };
                handler.SetWindow(form.Handle, ref rect);
                handler.DoPreview();

                DwfWrapperControl wrapper = FindWrapper(form);
                Assert.Equal(m_file, wrapper.SourceFile);
                // The wrapper sits in a parent container, and that container takes the host
                // rectangle.
                Assert.Equal(new Rectangle(0, 0, 320, 240), wrapper.Parent.Bounds);
                rect.right = 200;
                // Narrowing right from 320 to 200 changes only the width.
                handler.SetRect(ref rect);
                Assert.Equal(new Rectangle(0, 0, 200, 240), wrapper.Parent.Bounds);

                handler.Unload();
                Assert.Null(FindWrapper(form));
            }
        }

        [Fact]
        public void SaveGoesWhereTheHostRedirectsIt()
        {
            string redirected = Path.Combine(m_folder, "saved.dwf");
            List<string> completed = new List<string>();
            using (DwfWrapperControl control = new DwfWrapperControl())
            {
                // The viewer must exist before a save can succeed; without it Save fails with
                // 80070005, as the next test shows.
                control.CreateViewer(true);
                control.SourceFile = m_file;
                // A clean document saved with a false first argument raises no events, so Dirty is
                // set here.
                control.Dirty = true;
                // The handler rewrites the target, so the copy lands in saved.dwf and
                // SaveFileComplete reports that name.
                control.BeginSaveFile += (sender, e) => e.FileName = redirected;
                control.SaveFileComplete += (sender, e) => completed.Add(e.FileName);

                control.Save(false, m_file);

                Assert.Equal(File.ReadAllBytes(m_file), File.ReadAllBytes(redirected));
                Assert.Equal(new[] { redirected }, completed);
                Assert.False(control.Dirty);
            }
        }

        [Fact]
        public void SaveSkipsACleanDocumentAndFailsWhenCancelledViewOnlyOrUnwritable()
        {
            string target = Path.Combine(m_folder, "saved.dwf");
            bool goOn = true;
            List<string> events = new List<string>();
            using (DwfWrapperControl control = new DwfWrapperControl())
            {
                control.BeginSaveFile += (sender, e) => { events.Add("begin"); e.Continue = goOn; };
                control.SaveFileComplete += (sender, e) => events.Add("complete");
                // "X8" prints the negative HRESULT as its eight-digit two's-complement hex, for
                // example 80070005.
                control.SaveFileFailed += (sender, e) => events.Add("failed " + e.ReasonCode.ToString("X8"));
                control.SourceFile = m_file;

                // There is no viewer yet, so BeginSaveFile is raised and is followed by a failure
                // instead of completion.
                control.Save(true, target);
                Assert.Equal(new[] { "begin", "failed 80070005" }, events);

                control.CreateViewer(true);
                control.SourceFile = m_file;
                events.Clear();
                // The document is clean and the first argument is false, so this call raises no
                // event at all.
                control.Save(false, target);
                goOn = false;
                // A true first argument saves even a clean document, but Continue = false stops it
                // after "begin": no completion, no failure, no file.
                control.Save(true, target);
                Assert.Equal(new[] { "begin" }, events);
                Assert.False(File.Exists(target));

                goOn = true;
                events.Clear();
                control.Save(true, Path.Combine(m_folder, "missing", "saved.dwf"));
                // The expected code comes from the exception's own HResult, so a missing directory
                // reports the IO exception's HRESULT.
                Assert.Equal(new[] { "begin", "failed " + new DirectoryNotFoundException().HResult.ToString("X8") }, events);
            }
        }

        [Fact]
        public void DirtyServiceDoesNothingWithoutHandlersAndReachesTheControlWithThem()
        {
            string target = Path.Combine(m_folder, "saved.dwf");
            DwfWrapperDirtyServiceHost service = new DwfWrapperDirtyServiceHost();
            // With no handlers attached, SetDirty is lost, GetDirty reads false and Save writes
            // nothing.
            service.SetDirty(true);
            service.Save(target);
            Assert.False(service.GetDirty());
            Assert.False(File.Exists(target));

            using (DwfWrapperControl control = new DwfWrapperControl())
            {
                control.CreateViewer(true);
                control.SourceFile = m_file;
                // The three service events are delegated straight to the control, so the service's
                // state is the control's state.
                service.OnGetDirty += () => control.Dirty;
                service.OnSetDirty += dirty => control.Dirty = dirty;
                service.OnSave += fileName => control.Save(true, fileName);

                service.SetDirty(true);
                Assert.True(service.GetDirty());
                service.Save(target);
                Assert.True(File.Exists(target));
                // Saving through the control clears its Dirty flag, and GetDirty reflects that.
                Assert.False(service.GetDirty());
            }
        }

        [Fact]
        public void AutomationSelectsSectionsAndPagesByTitle()
        {
            DwfPreviewer previewer = Open();
            Assert.Equal("ePlot", previewer.GetCurrentSectionTypeName());
            previewer.SetCurrentSection("Model");
            Assert.Equal("eModel", previewer.GetCurrentSectionTypeName());
            // SetCurrentPage also takes a section title and switches back to the ePlot section.
            previewer.SetCurrentPage("Sheet 1");
            Assert.Equal("ePlot", previewer.GetCurrentSectionTypeName());
            // Titles match case-sensitively; "sheet 1" and an unknown title both throw.
            Assert.Throws<InvalidOperationException>(() => previewer.SetCurrentSection("sheet 1"));
            Assert.Throws<InvalidOperationException>(() => previewer.SetCurrentPage("Layout"));
        }

        [Fact]
        public void ViewRectIsReadBackAsSet()
        {
            DwfPreviewer previewer = Open();
            double left, bottom, right, top;
            // Arguments go in the order left, bottom, right, top, the same order GetViewRect
            // returns them.
            previewer.SetViewRect(1.5, 2, 30, 40);
            previewer.GetViewRect(out left, out bottom, out right, out top);
            Assert.Equal(new[] { 1.5, 2, 30, 40 }, new[] { left, bottom, right, top });
        }

        [Fact]
        public void PrintWritesTheViewAndColourSettingsToTheNamedPrinter()
        {
            string printer = MakePrinter("Plotter");
            DwfPreviewer previewer = Open();
            previewer.ApplyColorSetting_BlackAndWhite();
            previewer.SetPaperColorToWhite();

            // The coordinates 1, 5, 2, 6 come out in the job as "1 2 5 6". Paper A3, orientation 1
            // and copies 2 reach StartDocW's header line. The 0, 0, false arguments leave the
            // region as given.
            previewer.Print(m_file, 1, 5, 2, 6, 0, 0, false, "A3", "Plotter", 1, 2, true);

            // Single checks that exactly one job file, named by a GUID, was written.
            string job = File.ReadAllText(Directory.GetFiles(printer).Single());
            Assert.Contains("document " + m_file, job);
            Assert.Contains("paper A3 orientation 1 copies 2", job);
            // The PrintEx line records the region, the black-and-white colour setting, the white
            // paper colour and the current section.
            Assert.Contains("PrintEx region 1 2 5 6 blackAndWhite True colors BlackAndWhite paper 00FFFFFF section Sheet 1", job);
        }

        [Fact]
        public void PrintOf3DTakesTheWholeExtentAndSkipsAnUnknownPrinterOrThrowsOnAnUnknownPaper()
        {
            string printer = MakePrinter("Plotter");
            DwfPreviewer previewer = Open();

            // An unknown printer name prints nothing and raises no error.
            previewer.Print(m_file, 1, 5, 2, 6, 0, 0, false, "A4", "Other", 0, 1, false);
            Assert.Empty(Directory.GetFiles(printer));
            Assert.Throws<InvalidOperationException>(() => previewer.Print(m_file, 1, 5, 2, 6, 0, 0, false, "B5", "Plotter", 0, 1, false));

            previewer.ApplyColorSetting_ClearScale();
            // With the flag true, the region becomes 0, 0, 300, 200 from the two extent arguments,
            // and 1, 5, 2, 6 are ignored.
            previewer.Print(m_file, 1, 5, 2, 6, 300, 200, true, "Letter", "Plotter", 0, 1, false);
            previewer.ApplyColorSetting_RestoreColors();
            previewer.Print(m_file, 1, 5, 2, 6, 300, 200, true, "Letter", "Plotter", 0, 1, false);

            // Job files have GUID names in no set order, so both jobs are joined before searching.
            string jobs = string.Concat(Directory.GetFiles(printer).Select(File.ReadAllText));
            Assert.Contains("PrintEx region 0 0 300 200 blackAndWhite False colors ClearScale", jobs);
            Assert.Contains("PrintEx region 0 0 300 200 blackAndWhite False colors Colors", jobs);
        }

        [Fact]
        public void SaveToBitmapWritesABitmapOfTheAskedSize()
        {
            string bitmapPath = Path.Combine(m_folder, "page.png");
            DwfPreviewer previewer = Open();
            previewer.SaveToBitmap(bitmapPath, 40, 30);
            using (Bitmap bitmap = new Bitmap(bitmapPath))
            {
                Assert.Equal(new Size(40, 30), bitmap.Size);
            }
            // The file starts with "BM", the BMP signature, despite the .png name, so the format
            // does not follow the extension.
            Assert.Equal("BM", Encoding.ASCII.GetString(File.ReadAllBytes(bitmapPath), 0, 2));
            // A zero width is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => previewer.SaveToBitmap(bitmapPath, 0, 30));
        }

        [Fact]
        public void DisposeLetsALaterCallStartAFreshHelper()
        {
            DwfPreviewer previewer = Open();
            double left, bottom, right, top;
            previewer.SetViewRect(1, 2, 3, 4);
            previewer.Dispose();

            // Setting the source after Dispose starts a new helper, so the earlier view rect 1, 2,
            // 3, 4 is gone while section selection still works.
            previewer.SetDwfWrapperControlsExpressViewerControlSourcePath(m_file);
            previewer.GetViewRect(out left, out bottom, out right, out top);
            Assert.NotEqual(new[] { 1.0, 2, 3, 4 }, new[] { left, bottom, right, top });
            previewer.SetCurrentSection("Model");
            Assert.Equal("eModel", previewer.GetCurrentSectionTypeName());
        }
    }
}
