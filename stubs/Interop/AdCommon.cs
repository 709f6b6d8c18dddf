// Stand-in for the viewer's section interfaces (a renderer that can't be had here).
namespace Interop.AdCommon
{
    public interface IAdSection
    {
        string Title { get; }
        object SectionType { get; }
    }

    public interface IAdSectionType
    {
        string Name { get; }
    }
}
