/*
 * Registers the Amplitude tracker and its dependencies: a named HttpClient pointed at
 * settings.Url, a factory for default event data, the transient HTTP wrapper and the tracker as a
 * singleton, so one upload loop runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvorix.IxroNor.Agent.Settings;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Analytics
{
    internal static class IServiceCollectionExtensions
    {
        public static IServiceCollection AddAmplitudeAnalyticsTracker(this IServiceCollection services, AmplitudeSettings settings)
        {
            // The base address set here is what PostEvents' relative "batch" path resolves
            // against.
            services.AddHttpClient(AmplitudeHttpClient.ClientName, client =>
            {
                client.BaseAddress = new Uri(settings.Url);
            });

            services
                .AddSingleton<Func<AnalyticsData>>(sp => () =>
                {
                    // Each call of the factory resolves ICallService anew; if it is unregistered
                    // or has no current call, all three fields are null.
                    var callService = sp.GetService<ICallService>();

                    return new AnalyticsData
                    {
                        CallerId = callService?.CurrentCall?.CallerUri,
                        CallId = callService?.CurrentCall?.ConversationKey,
                        SessionId = callService?.CurrentCall?.SessionId,
                    };
                })
                .AddTransient<AmplitudeHttpClient>()
                .AddSingleton<IAnalyticsTrackerService, AmplitudeAnalyticsTrackerService>();

            return services;
        }
    }
}
