namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Sign-in in a modal; signing in happens on the sign-in page. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class SignInModalService;
