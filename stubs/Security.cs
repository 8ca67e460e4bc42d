// Stands in for the CMS host: the current user and the claim types that name its attributes.
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;

namespace EPiServer.Security;

public interface IPrincipalAccessor
{
    IPrincipal Principal { get; }
}

public class PrincipalAccessor(IHttpContextAccessor httpContextAccessor) : IPrincipalAccessor
{
    public IPrincipal Principal => httpContextAccessor.HttpContext?.User ?? new ClaimsPrincipal();
}

public class ClaimTypeOptions
{
    public string GivenName { get; set; } = ClaimTypes.GivenName;

    public string Surname { get; set; } = ClaimTypes.Surname;

    public string Email { get; set; } = ClaimTypes.Email;
}
