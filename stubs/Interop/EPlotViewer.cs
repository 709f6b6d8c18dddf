// Stand-in for the viewer's page viewer interfaces (a renderer that can't be had here):
// ExpressViewerControl implements them.
namespace Interop.EPlotViewer
{
    public interface IAdPageViewer2
    {
        bool PaperVisible { get; set; }
        bool MarkupsVisible { get; set; }
        bool PageLoaded { get; }
        void WaitForPageLoaded();
        object View { get; }
        void SetView(double left, double bottom, double right, double top);
        void RestoreColors();
        void SetBlackAndWhite();
        void SetClearScale();
        uint PaperColor { get; set; }
        void PrintEx(int hdc, double left, double bottom, double right, double top, bool blackAndWhite);
        void DrawToDC(int hdc, int x, int y, int width, int height);
        object Page { get; set; }
        object Pages { get; }
    }

    public interface IAdPageView
    {
        double Left { get; }
        double Bottom { get; }
        double Right { get; }
        double Top { get; }
    }
}
