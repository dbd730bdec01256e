/*
 * Checks that every service the client core registers resolves from the test context, that a
 * negative voice-call setting fails host start, and how PubSubService delivers and keeps messages.
 */
using AdminPanel.Client.Core.Infrastructure.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace AdminPanel.Client.Core.Tests;

public class ServicesTests : ClientCoreContext
{
    [Fact]
    public void EveryServiceTheClientCoreRegistersResolves()
    {
        // A fresh collection only lists what the extension registers; resolving happens in the
        // test context's provider. Open generic types are skipped because they cannot be resolved
        // without type arguments.
        var registered = new ServiceCollection().AddClientCoreProjectServices(new ConfigurationBuilder().Build());

        foreach (var serviceType in registered.Select(descriptor => descriptor.ServiceType).Where(type => !type.IsGenericTypeDefinition).Distinct())
        {
            Assert.NotNull(Services.GetService(serviceType));
        }
    }

    [Fact]
    public async Task ANegativeMaxVoiceCallMinutesStopsTheStart()
    {
        var builder = Host.CreateApplicationBuilder();
        // -1 for MaxVoiceCallMinutes is rejected when the options are validated at host start,
        // since Build runs outside the assertion.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["ServerAddress"] = "http://server.test/", ["MaxVoiceCallMinutes"] = "-1" });
        builder.Services.AddClientCoreProjectServices(builder.Configuration);
        using var host = builder.Build();

        await Assert.ThrowsAsync<OptionsValidationException>(() => host.StartAsync());
    }

    [Fact]
    public async Task PubSubDeliversToSubscribersUntilTheyLeaveAndKeepsPersistentMessagesForLaterOnes()
    {
        var pubSub = new PubSubService(NullLogger<PubSubService>.Instance);
        var heard = new List<string>();
        var unsubscribe = pubSub.Subscribe("A", payload => { heard.Add("first " + payload); return Task.CompletedTask; });

        // "first 1" is heard, and B has no subscriber. After unsubscribing, 3 is lost. 4 is
        // persistent, so it reaches the later A subscriber. 5 was not persistent, so the C
        // subscriber hears nothing.
        pubSub.Publish("A", 1);
        pubSub.Publish("B", 2);
        unsubscribe();
        pubSub.Publish("A", 3);
        pubSub.Publish("A", 4, persistent: true);
        pubSub.Publish("C", 5);
        pubSub.Subscribe("A", payload => { heard.Add("later " + payload); return Task.CompletedTask; });
        pubSub.Subscribe("C", payload => { heard.Add("never " + payload); return Task.CompletedTask; });
        // Yielding gives any asynchronous delivery a chance to run before the assertion.
        await Task.Yield();

        Assert.Equal(["first 1", "later 4"], heard);
    }
}
