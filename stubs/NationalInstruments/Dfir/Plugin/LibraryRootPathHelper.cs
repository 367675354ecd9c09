// Stand-in for the host framework's LibraryRootPathHelper: the folder that relative library paths of
// native calls on a diagram are taken from (the root's build spec says it; null when none is set).
namespace NationalInstruments.Dfir.Plugin
{
    public static class LibraryRootPathHelper
    {
        public static string GetRootPath(Node node) => node.DfirRoot?.LibraryRootPath;
    }
}
