// Stands in for the CMS host: virtual path helpers.
namespace EPiServer.Web;

public static class VirtualPathUtilityEx
{
    public static string RemoveTrailingSlash(string virtualPath)
    {
        return virtualPath.EndsWith('/') ? virtualPath[..^1] : virtualPath;
    }
}
