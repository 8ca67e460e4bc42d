// Does the CMS host's part, through the stand-in in stubs/: its services, roles and sign-in, a back-office page, and the add-on.
using Dalnonix.Cms.DependencyInjection;
using EPiServer.Authorization;
using EPiServer.DependencyInjection;
using EPiServer.Security;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorPages();
builder.Services.AddCmsHost();
builder.Services.Configure<CmsPolicyOptions>(options =>
{
    options.AdminRoles.Add("WebAdmins");
    options.EditRoles.Add("WebEditors");
});
builder.Services.AddAuthentication(QueryStringSignInHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, QueryStringSignInHandler>(QueryStringSignInHandler.SchemeName, null);
builder.Services.AddOpalChat();

var app = builder.Build();
app.UseAuthentication();
app.MapRazorPages();
app.Run();
