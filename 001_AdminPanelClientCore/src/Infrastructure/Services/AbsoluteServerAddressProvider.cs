namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The absolute address of the program's server; it converts to that address.
/// </summary>
public class AbsoluteServerAddressProvider
{
    public required Func<Uri?> GetAddress { get; init; }

    public static implicit operator Uri(AbsoluteServerAddressProvider provider) => provider.GetAddress()!;
}
