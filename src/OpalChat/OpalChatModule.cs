/*
 * Holds the module name used when registering the protected shell module.
 */
namespace Dalnonix.Cms.OpalChat;

internal static class OpalChatModule
{
    public const string ModuleName = "OpalChat";
}
