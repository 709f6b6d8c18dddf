// Stand-in for the viewer's composite viewer interface (a renderer that can't be had here):
// ExpressViewerControl implements it.
namespace Interop.ECompositeViewer
{
    public interface IAdECompositeViewer
    {
        object DocumentHandler { get; }
        object Section { get; set; }
        object Sections { get; }
    }
}
