/*
 * Defines a shell module type whose constructor passes null to its base.
 */
using EPiServer.Shell.Modules;

namespace Dalnonix.Cms.OpalChat;

/// <summary>
/// ShellModule
/// </summary>
internal sealed class OpalChatShellModule : ShellModule
{
    public OpalChatShellModule() : base(null)
    {
    }
}
