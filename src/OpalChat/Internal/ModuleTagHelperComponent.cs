/*
 * Adds the chat client to the head of back-office pages. It acts only on requests under the
 * protected module root, when an instance is configured and the user holds admin or edit roles. It
 * then appends a custom context element carrying claims, service endpoints and theme resources,
 * followed by a script, a stylesheet and a module script. Every guard returns before touching the
 * output. A per-request HttpContext.Items flag keeps the block from being added twice in one
 * request.
 */
using System.Text.Encodings.Web;
using EPiServer.Authorization;
using EPiServer.Formatters;
using EPiServer.Framework.Modules;
using EPiServer.Security;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Modules.Internal;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using EPiServer.Web;
using System.Text.Json;

namespace Dalnonix.Cms.OpalChat.Internal;

/// <summary>
/// Injects the chat context and client resources into the head of protected module pages
/// </summary>
internal class ModuleTagHelperComponent(
    IOpalInstanceChecker opalInstanceChecker,
    ProtectedModuleOptions protectedModuleOptions,
    IPrincipalAccessor principalAccessor,
    CmsPolicyOptions cmsPolicyOptions,
    ClaimTypeOptions claimTypeOptions,
    IOptions<OpalChatOptions> opalChatOptions,
    IModuleResourceResolver moduleResourceResolver,
    EPiServer.Shell.Internal.IEPiResourcesService ePiResourcesService,
    SystemTextJsonSettingsOptions jsonSettingsOptions) : TagHelperComponent
{
    /// <summary>
    /// Key of the per-request flag. Once present, later calls in the same request return early.
    /// </summary>
    internal const string OpalChatScriptHttpContextKey = "OpalChatScriptAdded";
    private readonly IOpalInstanceChecker _opalInstanceChecker = opalInstanceChecker;
    private readonly IPrincipalAccessor _principalAccessor = principalAccessor;
    private readonly CmsPolicyOptions _cmsPolicyOptions = cmsPolicyOptions;
    private readonly ClaimTypeOptions _claimTypeOptions = claimTypeOptions;
    private readonly IOptions<OpalChatOptions> _opalChatOptions = opalChatOptions;
    private readonly IModuleResourceResolver _moduleResourceResolver = moduleResourceResolver;
    private readonly EPiServer.Shell.Internal.IEPiResourcesService _ePiResourcesService = ePiResourcesService;
    private readonly SystemTextJsonSettingsOptions _jsonSettingsOptions = jsonSettingsOptions;
    /// <summary>
    /// Evaluated once per instance on first use, stripping the tilde and trailing slash: a root of
    /// "~/cms/" becomes "/cms", a form StartsWithSegments accepts.
    /// </summary>
    private readonly Lazy<PathString> _rootPath = new(() => protectedModuleOptions.RootPath.TrimStart('~').TrimEnd('/'));

    /// <summary>
    /// Set by Razor to the current view's context before ProcessAsync runs.
    /// </summary>
    [ViewContext]
    public required ViewContext ViewContext { get; set; }

    public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        var httpContext = ViewContext.HttpContext;
        if (httpContext == null)
        {
            return;
        }

        // Components are offered every head and body element; only head receives the injection.
        if (string.Equals(context.TagName, "head", StringComparison.OrdinalIgnoreCase) == false)
        {
            return;
        }

        // Matches whole segments only: with root "/cms", "/cms/edit" passes but "/cmsx" does not.
        if (httpContext.Request.Path.StartsWithSegments(_rootPath.Value, StringComparison.OrdinalIgnoreCase) == false)
        {
            return;
        }

        var hasOpalInstance = await _opalInstanceChecker.HasOpalInstanceAsync();
        if (hasOpalInstance == false)
        {
            return;
        }

        // Membership in either an admin role or an edit role is enough.
        if (!HasAdminAccess && !HasEditAccess)
        {
            return;
        }

        // Guards against a second head element or layout in the same request appending the block
        // again.
        if (httpContext.Items.ContainsKey(OpalChatScriptHttpContextKey))
        {
            return;
        }

        HtmlContentBuilder scripts = new HtmlContentBuilder();

        var contextTag = new TagBuilder("opti-opalchat-context");

        // For an unauthenticated or non-claims principal no user attributes are written, but the
        // instance and URL attributes below are still added.
        if (_principalAccessor.Principal is ClaimsPrincipal claimsPrincipal && claimsPrincipal.Identity?.IsAuthenticated == true)
        {
            // Pull info out of claims
            var userId = claimsPrincipal
                .Claims
                .FirstOrDefault(x => x.Type == "sub")?
                .Value ?? string.Empty;
            // The first matching claim wins, and a missing claim yields an empty attribute rather
            // than an omitted one.
            contextTag.Attributes.Add("user-id", userId);

            var firstName = claimsPrincipal
                .Claims
                .FirstOrDefault(x => x.Type == _claimTypeOptions.GivenName)?
                .Value ?? string.Empty;
            contextTag.Attributes.Add("user-firstname", firstName);

            var lastName = claimsPrincipal
                .Claims
                .FirstOrDefault(x => x.Type == _claimTypeOptions.Surname)?
                .Value ?? string.Empty;
            contextTag.Attributes.Add("user-lastname", lastName);

            var email = claimsPrincipal
                .Claims
                .FirstOrDefault(x => x.Type == _claimTypeOptions.Email)?
                .Value ?? string.Empty;
            contextTag.Attributes.Add("user-email", email);

            // Unlike the other claims, a missing name claim falls back to Identity.Name instead of
            // an empty string.
            var userName = claimsPrincipal
                .Claims
                .FirstOrDefault(x => x.Type == "name")?
                .Value;
            contextTag.Attributes.Add("user-name", userName ?? claimsPrincipal.Identity.Name);
        }

        // Get the Opal-Chat-specific options
        contextTag.Attributes.Add("instanceId", _opalChatOptions.Value.InstanceId);
        contextTag.Attributes.Add("serviceUrl", VirtualPathUtilityEx.RemoveTrailingSlash(_opalChatOptions.Value.ServiceUrl.AbsoluteUri));
        contextTag.Attributes.Add("appBaseUrl", VirtualPathUtilityEx.RemoveTrailingSlash(_opalChatOptions.Value.AppBaseUrl.AbsoluteUri));
        contextTag.Attributes.Add("socketUrl", VirtualPathUtilityEx.RemoveTrailingSlash(_opalChatOptions.Value.SocketUrl.AbsoluteUri));

        // Get any automatic or theme resources that are registered for EPi.opalchat
        // NOTE: We only request for the current theme the user is using. Ideally we want to be able to send multiple theme resources
        //       to the client so the theme can be switched on the fly, but this is overengineering atm, so we only support
        //       sending in the theme the user is currently using.
        var productId = "opalchat";
        var resources = _ePiResourcesService.GetResources(productId, httpContext.User.Identity?.Name);
        // A single registered resource is always exposed under the opalchat key
        if (resources.Count == 1)
        {
            // The value is read before its entry is removed. With zero or several entries the keys
            // stay as returned.
            var resource = resources[resources.First().Key];
            resources.Remove(resources.First().Key);
            resources["opalchat"] = resource;
        }
        // TagBuilder HTML-encodes attribute values on write, so the JSON's quotes are escaped
        // inside the attribute.
        contextTag.Attributes.Add("data-resources", JsonSerializer.Serialize(resources, _jsonSettingsOptions.SerializerOptions.JsonSerializerOptions));

        scripts.AppendHtml(contextTag);

        // Load in Scripts
        var setServiceUrlScript = new TagBuilder("script");
        // A classic script without defer runs as soon as it is parsed. The type=module bundle
        // below is deferred, so this script always executes first.
        setServiceUrlScript.Attributes.Add("src", _moduleResourceResolver.ResolveClientPath(Constants.ModuleName, "ClientResources/setServiceUrl.js"));
        scripts.AppendHtml(setServiceUrlScript);

        // Load in Css
        var cssLink = new TagBuilder("link");
        cssLink.Attributes.Add("rel", "stylesheet");
        cssLink.Attributes.Add("href", _moduleResourceResolver.ResolveClientPath(Constants.ModuleName, "ClientResources/dist/opalchat-bundle.css"));
        scripts.AppendHtml(cssLink);

        // Load in JS
        var jsScript = new TagBuilder("script");
        jsScript.Attributes.Add("type", "module");
        jsScript.Attributes.Add("src", _moduleResourceResolver.ResolveClientPath(Constants.ModuleName, "ClientResources/dist/opalchat-bundle.js"));
        scripts.AppendHtml(jsScript);

        // Renders once with the default encoder. The HtmlString wrapper keeps the already-encoded
        // markup from being encoded again on append.
        await using var writer = new StringWriter();
        scripts.WriteTo(writer, HtmlEncoder.Default);
        var appendableScripts = new HtmlString(writer.ToString());

        output.PostContent.AppendHtml(appendableScripts);
        // Set only after a successful append. Any early return above leaves it unset, so a later
        // head in the same request can still inject.
        httpContext.Items[OpalChatScriptHttpContextKey] = true;
    }

    /// <summary>
    /// The literal Administrators role grants access regardless of the configured admin roles.
    /// </summary>
    private bool HasAdminAccess =>
       _principalAccessor.Principal.IsInRole("Administrators")
        || _cmsPolicyOptions.AdminRoles.Any(x => _principalAccessor.Principal.IsInRole(x));

    /// <summary>
    /// Only the configured edit roles count here; there is no hard-coded fallback role.
    /// </summary>
    private bool HasEditAccess =>
        _cmsPolicyOptions.EditRoles.Any(x => _principalAccessor.Principal.IsInRole(x));
}
