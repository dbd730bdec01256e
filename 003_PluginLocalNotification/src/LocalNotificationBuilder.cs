namespace Plugin.LocalNotification;

/// <summary>
/// The <see cref="ILocalNotificationBuilder"/> that startup code configures.
/// </summary>
internal sealed class LocalNotificationBuilder : ILocalNotificationBuilder
{
}
