namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The PINs of the accounts of this device; the server checks them. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class AccountPinCipher;
