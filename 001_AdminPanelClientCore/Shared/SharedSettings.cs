namespace AdminPanel.Shared;

/// <summary>
/// Settings both the client and the server read, bound from the SharedSettings section.
/// </summary>
public class SharedSettings
{
    /// <summary>
    /// The most privileged sessions a user may be given by a quota.
    /// </summary>
    public int MaxPrivilegedSessionsQuota { get; set; } = 10;
}
