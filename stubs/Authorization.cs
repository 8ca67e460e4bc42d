// Stands in for the CMS host: the roles that hold admin and edit rights, set by the host.
namespace EPiServer.Authorization;

public class CmsPolicyOptions
{
    public IList<string> AdminRoles { get; } = new List<string>();

    public IList<string> EditRoles { get; } = new List<string>();
}
