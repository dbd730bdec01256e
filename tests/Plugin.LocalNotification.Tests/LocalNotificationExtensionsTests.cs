/*
 * Checks that UseLocalNotification calls its configure delegate with a builder, returns the same
 * MAUI app builder, and registers that same builder as ILocalNotificationBuilder in the built
 * app's services.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification.Tests;

public class LocalNotificationExtensionsTests
{
    [Fact]
    public void UseLocalNotificationRegistersTheConfiguredBuilderAndReturnsTheAppBuilder()
    {
        var builder = MauiApp.CreateBuilder();
        ILocalNotificationBuilder? configured = null;

        var returned = builder.UseLocalNotification(notifications => configured = notifications);

        Assert.Same(builder, returned);
        Assert.NotNull(configured);
        Assert.Same(configured, returned.Build().Services.GetService<ILocalNotificationBuilder>());
    }
}
