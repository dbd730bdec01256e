namespace Plugin.LocalNotification;

/// <summary>
/// The builder that <see cref="LocalNotificationExtensions.UseLocalNotification"/> hands to its
/// configuration delegate, and registers in the app's services once configured.
/// </summary>
public interface ILocalNotificationBuilder
{
}
