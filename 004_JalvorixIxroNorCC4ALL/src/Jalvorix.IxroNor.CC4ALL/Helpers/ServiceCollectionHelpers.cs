/*
 * Binds the CC4All settings section and registers the call-center services as singletons. It picks
 * the V1 or V2 client, authorization, SignalR and service implementations from the configured
 * ApiVersion. Because they are singletons, one CallSessionHelper and its CallCenterType are shared
 * by every consumer.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using Jalvorix.IxroNor.CC4All.Client;
using Jalvorix.IxroNor.CC4All.Client.Implementation;
using Jalvorix.IxroNor.CC4All.Models.Extended;
using Jalvorix.IxroNor.CC4All.Models.Settings;

namespace Jalvorix.IxroNor.CC4All.Helpers
{
    /// <summary>
    /// Extension methods for registering CC4All services with dependency injection container.
    /// </summary>
    public static class ServiceCollectionHelpers
    {
        /// <summary>
        /// Registers all CC4All related services required by Jalvorix.IxroNor.CC4All. V1 and V2/Extended.
        /// </summary>
        /// <param name="services">The service collection to register services with.</param>
        /// <param name="configuration">Configuration to read CC4All settings from.</param>
        public static void AddCc4All(this IServiceCollection services, IConfiguration configuration)
        {
            var configurationSection = configuration.GetSection(Cc4AllSettings.Section);           
            // The section is read eagerly only to pick the version. If the section or its
            // ApiVersion is missing, the dereference below throws.
            var cc4allSettings = configurationSection.Get<Cc4AllSettings>();
            // Configure makes the section available as IOptions<Cc4AllSettings> to constructors
            // such as the client base class.
            services.Configure<Cc4AllSettings>(configurationSection);

            services.AddSingleton<Helpers.CallSessionHelper>();
            services.AddSingleton<ICc4AllExtendedTokenProvider, Cc4AllExtendedTokenProvider>();

            // Matching ignores case, so "v1" and "v2" work too. Any other value registers none of
            // the four version-specific interfaces, leaving only the helper, token provider and
            // Cc4AllService.
            if (cc4allSettings.ApiVersion.Equals("V1", StringComparison.InvariantCultureIgnoreCase))
            {
                services.AddSingleton<ICc4AllExtendedClient, Cc4AllExtendedClient>();
                services.AddSingleton<ICc4AllExtendedAuthorizeClient, Cc4AllExtendedAuthorizeClient>();
                services.AddSingleton<ISignalRClient, SignalRClient>();
                services.AddSingleton<ICc4AllExtendedService, Cc4AllExtendedService>();
            }
            else if (cc4allSettings.ApiVersion.Equals("V2", StringComparison.InvariantCultureIgnoreCase))
            {
                services.AddSingleton<ICc4AllExtendedClient, Cc4AllExtendedClientV2>();
                services.AddSingleton<ICc4AllExtendedAuthorizeClient, Cc4AllExtendedAuthorizeClientV2>();
                services.AddSingleton<ISignalRClient, SignalRClientV2>();
                services.AddSingleton<ICc4AllExtendedService, Cc4AllExtendedServiceV2>();
            }

            services.AddSingleton<Cc4AllService>();
        }
    }
}
