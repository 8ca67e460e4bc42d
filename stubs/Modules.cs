// Stands in for the CMS host: the protected module root with its registered modules, and the shell module base.
namespace EPiServer.Shell.Modules;

public class ProtectedModuleOptions
{
    public string RootPath { get; set; } = "~/cms/";

    public ISet<string> Modules { get; } = new HashSet<string>();
}

public class ShellModule
{
    public ShellModule(string? name)
    {
    }
}
