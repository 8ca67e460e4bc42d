// Stands in for the CMS host: the module resource resolver's contract.
namespace EPiServer.Framework.Modules;

public interface IModuleResourceResolver
{
    /// <returns>The path of a registered module's resource, or null for a module that was never registered.</returns>
    string? ResolveClientPath(string moduleName, string path);
}
