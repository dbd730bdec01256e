namespace AdminPanel.Client.Core.Infrastructure.Services;

public enum ExceptionDisplayKind
{
    /// <summary>
    /// The user sees the error's message in a snack.
    /// </summary>
    Default,

    /// <summary>
    /// The error is only logged.
    /// </summary>
    None
}

/// <summary>
/// Logs an error and shows it to the user, unless its display kind is None.
/// </summary>
public class ExceptionHandler(SnackBarService snackBarService, ILogger<ExceptionHandler> logger)
{
    public void Handle(Exception exception, ExceptionDisplayKind displayKind = ExceptionDisplayKind.Default)
    {
        logger.LogError(exception, "{Message}", exception.Message);

        if (displayKind is not ExceptionDisplayKind.None)
        {
            snackBarService.Error(exception.Message);
        }
    }
}
