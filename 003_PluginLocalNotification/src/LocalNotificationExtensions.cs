/*
 * Extends MauiAppBuilder with a single method that startup code calls while setting up the app.
 * The call can take an optional configuration delegate, and it hands back the builder so setup can
 * continue.
 */
using System;
using System.Runtime.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

/// <summary>
/// Extension methods for the maui builder
/// </summary>
public static class LocalNotificationExtensions
{
    /// <summary>
    /// Adds the <see cref="LocalNotificationCenter" /> support to maui.
    /// </summary>
    /// <param name="builder">Maui's app builder</param>
    /// <param name="configureDelegate">An action delegate to configure the provided ILocalNotificationBuilder.</param>
    /// <returns>Maui's app builder</returns>    
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder, Action<ILocalNotificationBuilder>? configureDelegate = null)
    {
        var localNotificationBuilder = new LocalNotificationBuilder();
        configureDelegate?.Invoke(localNotificationBuilder);
        builder.Services.AddSingleton<ILocalNotificationBuilder>(localNotificationBuilder);

        // Returning the same instance lets startup code chain further builder calls after this
        // one.
        return builder;
    }
}
