namespace Dalnonix.Cms.OpalChat;

/// <summary>
/// Checks if the proper options are set
/// </summary>
public interface IOpalInstanceChecker
{
    /// <summary>
    /// Do the options have an instanceId
    /// </summary>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>True if it has an instanceId, otherwise false</returns>
    Task<bool> HasOpalInstanceAsync(CancellationToken cancellationToken = default);
}
