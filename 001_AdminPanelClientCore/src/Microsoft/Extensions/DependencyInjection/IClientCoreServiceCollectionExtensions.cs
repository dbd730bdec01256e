/*
 * Registers every client service on one collection in a single startup call, and the order
 * matters. Most services are scoped. Those added through AddSessioned become singletons in the
 * hybrid app, so all webview tabs share them, and are scoped elsewhere. Settings are bound from
 * configuration, exposed as a plain singleton and validated at startup. Outgoing HTTP requests
 * pass through a per-scope chain of delegating handlers, from logging on the outside down to
 * exception handling just above the transport. The server address provider either returns a fixed
 * absolute address or falls back to the HttpClient's base address.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using Bit.Belemetry;
using Bit.Butil;
using Bit.BevTools;
using Bit.Brouter;
using Microsoft.Extensions.Options;
using AdminPanel.Client.Core;
using AdminPanel.Client.Core.Components.Layout.Diagnostic;
using AdminPanel.Shared.Infrastructure.Services;
using AdminPanel.Shared.Infrastructure.Services.Contracts;
using AdminPanel.Client.Core.Infrastructure.Services;
using Microsoft.AspNetCore.SignalR.Client;
using AdminPanel.Client.Core.Infrastructure.Services.Contracts;
using AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;
using Bit.BlazorUI;
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Components.Authorization;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// This class is used to register all services of Client.Core.
/// </summary>
public static class IClientCoreServiceCollectionExtensions
{
    /// <summary>
    /// Shared registrations run first. When the same service type is registered again here, the
    /// later registration wins for single-instance resolution.
    /// </summary>
    public static IServiceCollection AddClientCoreProjectServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSharedProjectServices(configuration);

        services.AddTransient<IPrerenderStateService, NoOpPrerenderStateService>();

        services.AddScoped<ThemeService>();
        services.AddScoped<CultureService>();
        services.AddScoped<TimeZoneService>();
        services.AddScoped<LazyAssemblyLoader>();

        // Dev tools register at startup in development or in the hybrid app. The same flag also
        // helps decide whether telemetry diagnostics are on below.
        var bevToolsAtStartup = AppEnvironment.IsDevelopment() || AppPlatform.IsBlazorHybrid;
        services.AddBitBevToolsLoaderServices(options =>
        {
            options.RegisterAtStartup = bevToolsAtStartup;
            options.ShowBadge = false;
            options.AutoStart = BevToolsAutoStart.Browser;
            options.AdditionalAssemblies.Add("Bit.BevTools.Belemetry");
            options.ConfigureBevTools(bevToolsOptions =>
            {
                AppBevTools.Configure((BevToolsOptions)bevToolsOptions);
            });
        });
        services.AddBitBelemetryServices(options =>
        {
            // The default consent enables all five functional telemetry categories.
            options.Consent.Default = BelemetryFeatures.FunctionalTelemetryEssentials |
                                      BelemetryFeatures.FunctionalTelemetryDiagnostics |
                                      BelemetryFeatures.FunctionalTelemetryUsers |
                                      BelemetryFeatures.FunctionalTelemetryFeatures |
                                      BelemetryFeatures.FunctionalTelemetryPersonalization;
            // && binds tighter than ||, so diagnostics are on when bevToolsAtStartup is true or
            // when running in a browser outside production. For example, a browser build in
            // production that is not development gives false || (true && false), which is false.
            options.Diagnostics.Enabled = bevToolsAtStartup || AppPlatform.IsBrowser && AppEnvironment.IsProduction() is false;

            if (AppPlatform.IsBlazorHybridOrBrowser)
            {
                options.AddProcessor(new AppBelemetryProcessor(AppEnvironment.IsDevelopment(), isBlazorHybrid: AppPlatform.IsBlazorHybrid));
            }
        });

        services.AddScoped<SignInModalService>();
        services.AddScoped<AccountSwitchService>();
        services.AddScoped<ImageEditorService>();

        services.AddScoped<IAuthTokenProvider, ClientSideAuthTokenProvider>();

        services.AddScoped<IExternalNavigationService, DefaultExternalNavigationService>();
        services.AddScoped<FileSaveService>();
        services.AddScoped<ClearAppFilesService>();

        services.AddScoped<ConsentService>();

        services.AddScoped<IAdsService, AdsService>();

        // An absolute configured address is parsed once and captured. A relative one, such as
        // api/, fails the absolute parse and falls back to the HttpClient's BaseAddress.
        if (Uri.TryCreate(configuration.GetServerAddress(), UriKind.Absolute, out var serverAddress))
        {
            services.AddScoped<AbsoluteServerAddressProvider>(sp => new AbsoluteServerAddressProvider
            {
                GetAddress = () => serverAddress
            });
        }
        else
        {
            // HttpClient is resolved inside GetAddress, not when the provider is built, so the
            // lookup happens each time the address is read.
            services.AddScoped<AbsoluteServerAddressProvider>(sp => new AbsoluteServerAddressProvider
            {
                GetAddress = () => sp.GetRequiredService<HttpClient>().BaseAddress
            });
        }

        services.AddSessioned<PubSubService>();
        services.AddSessioned<StorageService>();
        services.AddSessioned<ExceptionHandler>();
        services.AddSessioned<SnackBarService>();
        services.AddSessioned<StatusPageService>();
        services.AddSessioned<ElevatedAccessService>();
        services.AddSessioned<AccountPinCipher>();
        services.AddSessioned<NotificationPreferenceService>();

        services.AddSessioned<ILocalHttpServer, NoOpLocalHttpServer>();
        services.AddSessioned<ITelemetryContext, AppTelemetryContext>();

        // AuthManager is built from the provider and OnInit runs before any consumer receives it.
        // It is registered under the base type so authorization components resolve it.
        services.AddSessioned<AuthenticationStateProvider>(sp =>
        {
            var result = ActivatorUtilities.CreateInstance<AuthManager>(sp);
            result.OnInit();
            return result;
        });

        // This cast always succeeds because the factory above only creates an AuthManager. Both
        // registrations share the same lifetime, so both service types map to one instance.
        services.AddSessioned<AuthManager>(sp => (AuthManager)sp.GetRequiredService<AuthenticationStateProvider>());

        // Lets consumers take ClientCoreSettings directly. Reading Value throws an options
        // validation exception if the bound values are invalid.
        services.AddSingleton(sp => sp.GetRequiredService<IOptions<ClientCoreSettings>>().Value);
        services.AddSingleton<IValidateOptions<ClientCoreSettings>, ClientCoreSettingsValidator>();
        // Binds the configuration root rather than a section, so top-level keys such as
        // ServerAddress map straight to properties. ValidateOnStart runs the validator when the
        // host starts, so bad settings fail early.
        services.AddOptions<ClientCoreSettings>().Bind(configuration).ValidateOnStart();

        services.AddBitButilServices();
        services.AddBitBrouterServices();
        services.AddBitBlazorUIExtrasServices(AppPlatform.IsBlazorHybrid,
            accentColorConfigBuilder: options =>
            {
                options.FirstPaintStrategy = BitAccentColorFirstPaintStrategy.QueryCookieThenLocalStorageAndCookieThenSystemSettings;
                options.Persistence = BitAccentColorPersistence.LocalStorageAndCookie;
            });

        // The factory takes an optional transport handler. When it is null, the browser uses
        // HttpClientHandler and other platforms use a tuned SocketsHttpHandler.
        services.AddScoped(serviceProvider => new HttpMessageHandlersChainFactory(transportHandler =>
        {
            // A 15-minute PooledConnectionLifetime recycles pooled connections, so DNS changes are
            // eventually picked up. Only TLS 1.2 and 1.3 are allowed, and all compression methods
            // are decoded automatically.
            transportHandler ??= AppPlatform.IsBrowser
                                    ? new HttpClientHandler()
                                    : new SocketsHttpHandler
                                    {
                                        EnableMultipleHttp2Connections = true,
                                        EnableMultipleHttp3Connections = true,
                                        PooledConnectionLifetime = TimeSpan.FromMinutes(15),
                                        AutomaticDecompression = DecompressionMethods.All,
                                        SslOptions = new SslClientAuthenticationOptions
                                        {
                                            EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
                                        }
                                    };

            // A request passes logging, cache, headers, auth, retry and then exception handling
            // before reaching the transport, and the response returns in reverse. Because retry
            // sits inside auth, retried attempts do not pass through the auth handler again.
            // Exception handling sees each attempt. Each handler gets its dependencies from the
            // scope's provider.
            return ActivatorUtilities.CreateInstance<LoggingDelegatingHandler>(serviceProvider,
                    ActivatorUtilities.CreateInstance<CacheDelegatingHandler>(serviceProvider,
                        ActivatorUtilities.CreateInstance<RequestHeadersDelegatingHandler>(serviceProvider,
                            ActivatorUtilities.CreateInstance<AuthDelegatingHandler>(serviceProvider,
                                ActivatorUtilities.CreateInstance<RetryDelegatingHandler>(serviceProvider,
                                    ActivatorUtilities.CreateInstance<ExceptionDelegatingHandler>(serviceProvider,
                                        transportHandler))))));
        }));

        services.AddTypedHttpClients();

        services.AddScoped<IRetryPolicy, SignalRInfiniteRetryPolicy>();
        services.AddSessioned<AppHubConnection>();

        return services;
    }

    /// <summary>
    /// In Blazor Hybrid, creates a singleton instance to be used across all webview documents (tabs).
    /// In Blazor Browser and other hosting models, creates a scoped instance—one per user session.
    /// </summary>
    internal static IServiceCollection AddSessioned<TService, TImplementation>(this IServiceCollection services)
          where TService : class
           where TImplementation : class, TService
    {
        // TImplementation is built by the container, so in the hybrid app one instance lives for
        // the whole app.
        if (AppPlatform.IsBlazorHybrid)
        {
            return services.AddSingleton<TService, TImplementation>();
        }
        return services.AddScoped<TService, TImplementation>();
    }

    /// <summary>
    /// In Blazor Hybrid, creates a singleton instance to be used across all webview documents (tabs).
    /// In Blazor Browser and other hosting models, creates a scoped instance—one per user session.
    /// </summary>
    internal static IServiceCollection AddSessioned<TService>(this IServiceCollection services, Func<IServiceProvider, TService> implementationFactory)
        where TService : class
    {
        if (AppPlatform.IsBlazorHybrid)
        {
            // A singleton factory receives the root provider. In the hybrid app, any scoped
            // service it resolves is therefore not tied to one tab's scope.
            services.Add(ServiceDescriptor.Singleton(implementationFactory));
        }
        else
        {
            services.Add(ServiceDescriptor.Scoped(implementationFactory));
        }

        return services;
    }

    /// <summary>
    /// In Blazor Hybrid, creates a singleton instance to be used across all webview documents (tabs).
    /// In Blazor Browser and other hosting models, creates a scoped instance—one per user session.
    /// </summary>
    internal static void AddSessioned<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] TService>(this IServiceCollection services)
        where TService : class
    {
        // The attribute keeps TService's public constructors through trimming, because the
        // container creates TService by reflection.
        if (AppPlatform.IsBlazorHybrid)
        {
            services.AddSingleton<TService>();
        }
        else
        {
            services.AddScoped<TService>();
        }
    }
}
