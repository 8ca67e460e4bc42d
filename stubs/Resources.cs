// Stands in for the CMS host: the resources (name -> URL) that are registered for a product.
namespace EPiServer.Shell.Internal;

public interface IEPiResourcesService
{
    IDictionary<string, string> GetResources(string productId, string? userName);
}

public class EPiResourcesService : IEPiResourcesService
{
    /// <summary>
    /// Product id -> (name -> URL).
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> Registered { get; } = [];

    public IDictionary<string, string> GetResources(string productId, string? userName)
    {
        return new Dictionary<string, string>(Registered.GetValueOrDefault(productId) ?? []);
    }
}
