/*
 * Registers everything the integration needs through AddOpalChat: the protected shell module, the
 * tag helper component, the instance checker, the menu provider, and options bound from the
 * Dalnonix:OpalChat section. The parameterless overload forwards an empty configure action. The
 * TryAdd calls keep repeated calls from duplicating service registrations, though each call still
 * adds its own options configuration steps.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using EPiServer.DependencyInjection;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Dalnonix.Cms.OpalChat;
using Dalnonix.Cms.OpalChat.Internal;
using EPiServer.Shell.Navigation;

namespace Dalnonix.Cms.DependencyInjection;

/// <summary>
/// Extension methods on an IServiceCollection to register the services
/// required for the Opal Chat integration
/// </summary>
public static class OpalChatServiceCollectionExtensions
{
    public static IServiceCollection AddOpalChat(this IServiceCollection services)
    {
        return AddOpalChat(services, _ => { });
    }

    public static IServiceCollection AddOpalChat(
        this IServiceCollection services
        , Action<OpalChatOptions> configureOptions)
    {
        // This name and Constants.ModuleName, used to resolve client resource paths, must stay
        // equal.
        services.TryAddProtectedShellModule(OpalChatModule.ModuleName);

        // Registers tag helper component so we dynamically register the needed resources/injection
        services.TryAddEnumerable(ServiceDescriptor.Transient<ITagHelperComponent, ModuleTagHelperComponent>());

        // Service that checks against options to determine if an Opal instance is configured
        services.TryAddSingleton<IOpalInstanceChecker, DefaultOpalInstanceChecker>();

        // Registers the MenuProvider for Dashboard
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMenuProvider, MenuProvider>());

        // Registers the Options type for binding configurations in appsettings.json
        services.AddOptions<OpalChatOptions>()
            .BindConfiguration("Dalnonix:OpalChat")
            .ValidateDataAnnotations()
            .ValidateOnStart();

        // Configure actions run in registration order, so this code overrides values bound from
        // configuration. ValidateOnStart then checks the Required URIs at startup; InstanceId has
        // no such check, and an empty value simply disables the feature.
        services.Configure(configureOptions);
        return services;
    }
}
