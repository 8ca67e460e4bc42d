/*
 * Tests the add-on against the stub host. Services builds the collection the way the host does:
 * the host services, an in-memory configuration holding the instance id, the admin and edit roles,
 * and then the add-on. The tests check registration, options binding and start-up validation, the
 * instance check, the menu entry, and the head markup that the add-on's tag helper component
 * appends. Request builds a user with a name, a "sub" claim, a given name, a surname, an email and
 * one role. Inject runs the component the way Razor would and returns what it appended.
 */
using System.Security.Claims;
using Dalnonix.Cms.DependencyInjection;
using Dalnonix.Cms.OpalChat.Internal;
using EPiServer.Authorization;
using EPiServer.DependencyInjection;
using EPiServer.Framework.Localization;
using EPiServer.Shell.Internal;
using EPiServer.Shell.Navigation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.OpalChat.Tests;

public class OpalChatTests
{
    /// <summary>
    /// Builds the services as the host does: its own, the configuration, its roles, then the add-on.
    /// </summary>
    private static ServiceCollection Services(string instanceId, Action<OpalChatOptions>? configure = null)
    {
        // The section supplies only the instance id, under the key "Dalnonix:OpalChat:InstanceId";
        // the first test expects it to be bound to OpalChatOptions.InstanceId.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Dalnonix:OpalChat:InstanceId"] = instanceId })
            .Build();
        var services = new ServiceCollection();
        // AddCmsHost comes first so the options singletons and IHttpContextAccessor exist, and
        // AddOpalChat comes last; a null configure becomes a no-op, so the configuration value
        // stands.
        services.AddCmsHost()
            .AddSingleton<IConfiguration>(configuration)
            .Configure<CmsPolicyOptions>(options =>
            {
                options.AdminRoles.Add("WebAdmins");
                options.EditRoles.Add("WebEditors");
            })
            .AddOpalChat(configure ?? (_ => { }));
        return services;
    }

    /// <summary>
    /// The default id "instance-1" is one that the instance test expects to count as configured.
    /// </summary>
    private static ServiceProvider Build(string instanceId = "instance-1") => Services(instanceId).BuildServiceProvider();

    /// <summary>
    /// The "sub" claim "42" is expected as user-id in the markup, and ClaimTypes.Name "ed" as
    /// user-name.
    /// </summary>
    private static HttpContext Request(string path, string role) => new DefaultHttpContext
    {
        Request = { Path = path },
        User = new ClaimsPrincipal(new ClaimsIdentity(
        [
            new Claim(ClaimTypes.Name, "ed"),
            new Claim("sub", "42"),
            new Claim(ClaimTypes.GivenName, "Ed"),
            new Claim(ClaimTypes.Surname, "Itor"),
            new Claim(ClaimTypes.Email, "ed@example.com"),
            new Claim(ClaimTypes.Role, role)
        ], "test"))
    };

    /// <summary>
    /// Runs the add-on's tag helper component on one element, as Razor does, and returns what it appended.
    /// </summary>
    private static async Task<string> Inject(IServiceProvider provider, HttpContext httpContext, string tagName = "head")
    {
        // The stub PrincipalAccessor reads the user through IHttpContextAccessor, so without this
        // step it would hand the component an empty ClaimsPrincipal.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;
        // Single() fails the test if the component is registered zero times or more than once.
        var component = provider.GetServices<ITagHelperComponent>().OfType<ModuleTagHelperComponent>().Single();
        component.ViewContext = new ViewContext { HttpContext = httpContext };
        // The child content is empty, so the test reads only what the component adds to
        // PostContent.
        var output = new TagHelperOutput(tagName, [], (_, _) => Task.FromResult<TagHelperContent>(new DefaultTagHelperContent()));
        await component.ProcessAsync(new TagHelperContext(tagName, [], new Dictionary<object, object>(), "id"), output);
        return output.PostContent.GetContent();
    }

    /// <summary>
    /// AddCmsHost registers no IMenuProvider, so this resolves the add-on's provider and collects
    /// all of its items.
    /// </summary>
    private static Task<List<MenuItem>> Menu(IServiceProvider provider) =>
        provider.GetRequiredService<IMenuProvider>().GetMenuItemsAsync(CancellationToken.None).ToListAsync().AsTask();

    [Fact]
    public void AddOpalChat_twice_registers_once_and_binds_the_section()
    {
        // AddOpalChat runs a second time here on top of the call in Services; the test expects one
        // MenuProvider and one component all the same.
        using var provider = Services("from-config").AddOpalChat().BuildServiceProvider();

        Assert.Single(provider.GetServices<IMenuProvider>().OfType<MenuProvider>());
        Assert.Single(provider.GetServices<ITagHelperComponent>().OfType<ModuleTagHelperComponent>());
        Assert.Equal("from-config", provider.GetRequiredService<IOptions<OpalChatOptions>>().Value.InstanceId);
    }

    [Fact]
    public void Configure_action_overrides_the_section()
    {
        // The configure action is expected to win over the configuration value "from-config".
        using var provider = Services("from-config", options => options.InstanceId = "from-code").BuildServiceProvider();

        Assert.Equal("from-code", provider.GetRequiredService<IOptions<OpalChatOptions>>().Value.InstanceId);
    }

    [Fact]
    public void Start_up_validation_fails_without_a_required_uri()
    {
        // A null SocketUrl must make IStartupValidator.Validate throw OptionsValidationException.
        using var provider = Services("instance-1", options => options.SocketUrl = null!).BuildServiceProvider();

        Assert.Throws<OptionsValidationException>(() => provider.GetRequiredService<IStartupValidator>().Validate());
    }

    [Theory]
    [InlineData("instance-1", true)]
    [InlineData("", false)]
    [InlineData("   ", false)]
    [InlineData(null, false)]
    public async Task Instance_is_configured_only_with_an_id(string? instanceId, bool expected)
    {
        // The null! row passes null through the non-nullable property; the empty, whitespace and
        // null rows all expect false.
        using var provider = Services("from-config", options => options.InstanceId = instanceId!).BuildServiceProvider();

        Assert.Equal(expected, await provider.GetRequiredService<IOpalInstanceChecker>().HasOpalInstanceAsync());
    }

    [Fact]
    public async Task Menu_has_one_entry_only_with_an_instance()
    {
        using var provider = Build();

        var item = Assert.Single(await Menu(provider));
        // The tuple checks the label, the "#dalnonix-opalchat" URL, sort index -1000 and the edit
        // policy in one assertion.
        Assert.Equal(("Ask Mark", "#dalnonix-opalchat", -1000, "episerver:cmsedit"), (item.Text, item.Url, item.SortIndex, item.AuthorizationPolicy));

        // Setting the stub's key "/opalchat/menuitem/label" changes the label on the next call, so
        // the provider is expected to read it on each call.
        provider.GetRequiredService<LocalizationService>().Strings["/opalchat/menuitem/label"] = "Frag Mark";
        Assert.Equal("Frag Mark", Assert.Single(await Menu(provider)).Text);

        // An empty instance id is expected to yield no menu item at all.
        using var withoutInstance = Build("");
        Assert.Empty(await Menu(withoutInstance));
    }

    [Fact]
    public async Task Head_gets_the_context_and_tags_once_a_request()
    {
        using var provider = Build();
        var httpContext = Request("/cms/edit", "WebAdmins");

        // Attributes appear in alphabetical order, and data-resources is "{}" because nothing is
        // registered. The paths come from the stub resolver: "~/cms/" becomes "/cms" after
        // trimming, then "/OpalChat/" and the resource path are appended.
        Assert.Equal(
            "<opti-opalchat-context appBaseUrl=\"https://opal.example\" data-resources=\"{}\" instanceId=\"instance-1\" " +
            "serviceUrl=\"https://opal-backend.example\" socketUrl=\"https://ws.opal.example\" user-email=\"ed@example.com\" " +
            "user-firstname=\"Ed\" user-id=\"42\" user-lastname=\"Itor\" user-name=\"ed\"></opti-opalchat-context>" +
            "<script src=\"/cms/OpalChat/ClientResources/setServiceUrl.js\"></script>" +
            "<link href=\"/cms/OpalChat/ClientResources/dist/opalchat-bundle.css\" rel=\"stylesheet\"></link>" +
            "<script src=\"/cms/OpalChat/ClientResources/dist/opalchat-bundle.js\" type=\"module\"></script>",
            await Inject(provider, httpContext));
        // A second run on the same HttpContext appends nothing, so the tags go out once per
        // request.
        Assert.Equal("", await Inject(provider, httpContext));
    }

    [Theory]
    [InlineData("body", "/cms", "instance-1", "WebAdmins")]
    [InlineData("head", "/cmsx", "instance-1", "WebAdmins")]
    [InlineData("head", "/cms", "", "WebAdmins")]
    [InlineData("head", "/cms", "instance-1", "Visitors")]
    public async Task Guards_append_nothing_and_leave_the_request_unflagged(string tagName, string path, string instanceId, string role)
    {
        using var provider = Build(instanceId);
        var httpContext = Request(path, role);

        Assert.Equal("", await Inject(provider, httpContext, tagName));
        // When nothing is appended, the key ModuleTagHelperComponent.OpalChatScriptHttpContextKey
        // must stay out of Items.
        Assert.False(httpContext.Items.ContainsKey(ModuleTagHelperComponent.OpalChatScriptHttpContextKey));
    }

    [Theory]
    [InlineData("WebEditors")]
    [InlineData("Administrators")]
    public async Task An_edit_role_or_Administrators_is_enough(string role)
    {
        // "Administrators" is in neither configured list, yet it is expected to pass along with
        // the edit role.
        using var provider = Build();

        Assert.StartsWith("<opti-opalchat-context", await Inject(provider, Request("/cms", role)));
    }

    [Fact]
    public async Task One_resource_is_sent_as_opalchat_and_two_keep_their_keys()
    {
        using var provider = Build();
        // The cast reaches the stub's Registered dictionary, and the singleton makes its entries
        // visible to the component.
        var registered = ((EPiResourcesService)provider.GetRequiredService<IEPiResourcesService>()).Registered;

        // With a single entry, the expected JSON uses the key "opalchat" instead of "dark"; the
        // quotes appear HTML-encoded as &quot;.
        registered["opalchat"] = new() { ["dark"] = "/dark.css" };
        Assert.Contains("data-resources=\"{&quot;opalchat&quot;:&quot;/dark.css&quot;}\"", await Inject(provider, Request("/cms", "WebAdmins")));

        // The stub copies the dictionary on each GetResources call, so the second entry shows up
        // on the next Inject, and both keys are expected to keep their names.
        registered["opalchat"]["light"] = "/light.css";
        Assert.Contains(
            "data-resources=\"{&quot;dark&quot;:&quot;/dark.css&quot;,&quot;light&quot;:&quot;/light.css&quot;}\"",
            await Inject(provider, Request("/cms", "WebAdmins")));
    }
}
