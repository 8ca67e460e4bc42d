/*
 * Decides whether an assistant instance is configured by testing the bound options' InstanceId.
 * The menu provider and the tag helper component both consult it before showing anything.
 */
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.OpalChat.Internal;

/// <summary>
/// Checks if the proper options are set
/// </summary>
/// <param name="options">The options to verify</param>
internal sealed class DefaultOpalInstanceChecker(IOptions<OpalChatOptions> options) : IOpalInstanceChecker
{
    private readonly IOptions<OpalChatOptions> _options = options;

    /// <summary>
    /// Do the options have an instanceId
    /// </summary>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>True if it has an instanceId, otherwise false</returns>
    public Task<bool> HasOpalInstanceAsync(CancellationToken cancellationToken = default)
    {
        // Null, empty and whitespace-only ids all count as unconfigured. The result is computed
        // synchronously and wrapped in a completed task, and the token is never read.
        return Task.FromResult(string.IsNullOrWhiteSpace(_options.Value.InstanceId) == false);
    }
}
