// Stand-in for the viewer's page interface (a renderer that can't be had here).
namespace Interop.EPlotModel
{
    public interface IAdPage
    {
        string Name { get; }
    }
}
