// Builds a MauiApp the way a MAUI app's startup does, with UseLocalNotification, and prints what
// the call registered in the app's services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Plugin.LocalNotification;

var builder = MauiApp.CreateBuilder();
ILocalNotificationBuilder? configured = null;
var returned = builder.UseLocalNotification(notifications => configured = notifications);
var app = returned.Build();

var registered = app.Services.GetService<ILocalNotificationBuilder>();
Console.WriteLine($"Same app builder returned: {ReferenceEquals(returned, builder)}");
Console.WriteLine($"Registered ILocalNotificationBuilder: {registered?.GetType().FullName ?? "none"}");
Console.WriteLine($"It is the builder the delegate configured: {registered is not null && ReferenceEquals(registered, configured)}");
