// Stands in for the CMS host: resolves a registered module's client resources under the protected root.
using EPiServer.Framework.Modules;

namespace EPiServer.Shell.Modules.Internal;

public class ModuleResourceResolver(ProtectedModuleOptions options) : IModuleResourceResolver
{
    public string? ResolveClientPath(string moduleName, string path)
    {
        return options.Modules.Contains(moduleName)
            ? $"{options.RootPath.TrimStart('~').TrimEnd('/')}/{moduleName}/{path}"
            : null;
    }
}
