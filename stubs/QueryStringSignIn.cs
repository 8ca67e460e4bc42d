// Stands in for the CMS host's sign-in: signs a request in from its query string,
// e.g. ?user=ed&roles=WebEditors,Writers&givenname=Ed&surname=Itor&email=ed@example.com
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EPiServer.Security;

public class QueryStringSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "QueryString";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var query = Request.Query;
        if (string.IsNullOrEmpty(query["user"]))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var claims = new List<Claim> { new(ClaimTypes.Name, query["user"]!) };
        claims.AddRange(query["roles"].SelectMany(roles => roles!.Split(',', StringSplitOptions.RemoveEmptyEntries))
            .Select(role => new Claim(ClaimTypes.Role, role)));
        foreach (var (key, type) in new[] { ("givenname", ClaimTypes.GivenName), ("surname", ClaimTypes.Surname), ("email", ClaimTypes.Email) })
        {
            if (!string.IsNullOrEmpty(query[key]))
            {
                claims.Add(new Claim(type, query[key]!));
            }
        }

        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}
