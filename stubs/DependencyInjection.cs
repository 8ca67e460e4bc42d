// Stands in for the CMS host: registers the host's own services and the add-ons' protected shell modules.
using EPiServer.Authorization;
using EPiServer.Formatters;
using EPiServer.Framework.Localization;
using EPiServer.Framework.Modules;
using EPiServer.Security;
using EPiServer.Shell.Internal;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Modules.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace EPiServer.DependencyInjection;

public static class CmsHostServiceCollectionExtensions
{
    /// <summary>
    /// Registers the named module under the protected root; a second call with the same name adds nothing.
    /// </summary>
    public static IServiceCollection TryAddProtectedShellModule(this IServiceCollection services, string name)
    {
        return services.Configure<ProtectedModuleOptions>(options => options.Modules.Add(name));
    }

    /// <summary>
    /// Registers the host's services; its options objects are plain singletons that Configure&lt;T&gt; sets up.
    /// </summary>
    public static IServiceCollection AddCmsHost(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        AddOptionsValue<ProtectedModuleOptions>(services);
        AddOptionsValue<CmsPolicyOptions>(services);
        AddOptionsValue<ClaimTypeOptions>(services);
        AddOptionsValue<SystemTextJsonSettingsOptions>(services);
        services.AddSingleton<IPrincipalAccessor, PrincipalAccessor>();
        services.AddSingleton<IModuleResourceResolver, ModuleResourceResolver>();
        services.AddSingleton<IEPiResourcesService, EPiResourcesService>();
        services.AddSingleton<LocalizationService>();
        return services;
    }

    private static void AddOptionsValue<T>(IServiceCollection services) where T : class
    {
        services.AddOptions<T>();
        services.AddSingleton(provider => provider.GetRequiredService<IOptions<T>>().Value);
    }
}
