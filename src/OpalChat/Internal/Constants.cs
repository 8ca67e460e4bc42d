/*
 * Holds the module name used to resolve the client resource paths.
 */
namespace Dalnonix.Cms.OpalChat.Internal;

internal static class Constants
{
    internal const string ModuleName = "OpalChat";
}
