namespace Connectivity.PreviewHandler
{
    /// <summary>
    /// The automation members for plotting: open a file off screen, pick a section and a page,
    /// read or set the view, set colours, print and save a bitmap.
    /// </summary>
    public interface IDesignReviewPlotHelper
    {
        void Dispose();

        void SetDwfWrapperControlsExpressViewerControlSourcePath(string sourcePath);

        void WaitForPageLoaded();

        void SetCurrentSection(string sectionTitle);

        void SetCurrentPage(string pageTitle);

        string GetCurrentSectionTypeName();

        void GetViewRect(out double left, out double bottom, out double right, out double top);

        void SetViewRect(double left, double bottom, double right, double top);

        void ApplyColorSetting_RestoreColors();

        void ApplyColorSetting_BlackAndWhite();

        void ApplyColorSetting_ClearScale();

        void SetPaperColorToWhite();

        void Print(
            string fullFilename,
            double left, double right, double bottom, double top,
            double width, double height,
            bool is3dFile,
            string printPaperName, string device, int orientation,
            short numCopies,
            bool blackAndWhite
            );

        void SaveToBitmap(string bitmapFullPath, int width, int height);
    }
}
