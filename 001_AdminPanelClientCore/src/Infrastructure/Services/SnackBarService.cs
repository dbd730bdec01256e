/*
 * Sends pop-up notices as one "SHOW_SNACK" message whose payload is a (title, body, color) tuple,
 * so a subscriber to that message must unpack the same tuple shape.
 */
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Raises a snackbar by publishing a message through <see cref="PubSubService"/>.
/// </summary>
public partial class SnackBarService
{
    [AutoInject] private readonly PubSubService pubSubService = default!;

    public void Show(string title, string body = "", BitColor color = BitColor.Info)
    {
        pubSubService.Publish("SHOW_SNACK", (title, body, color), true);
    }

    /// <summary>
    /// Each helper only fixes the color, and body defaults to an empty string rather than null.
    /// </summary>
    public void Info(string title, string body = "") => Show(title, body, BitColor.Info);
    public void Success(string title, string body = "") => Show(title, body, BitColor.Success);
    public void Warning(string title, string body = "") => Show(title, body, BitColor.Warning);
    public void Error(string title, string body = "") => Show(title, body, BitColor.Error);
}
