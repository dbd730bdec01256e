/*
 * Holds the client settings bound from configuration. The source-generated validator checks their
 * data annotations whenever the options are validated.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Options;

namespace AdminPanel.Client.Core;

[OptionsValidator]
public sealed partial class ClientCoreSettingsValidator : IValidateOptions<ClientCoreSettings>;

/// <summary>
/// Settings available to Client.Core.
/// </summary>
public record ClientCoreSettings
{
    public string ServerAddress { get; set; } = default!;

    public string? GoogleRecaptchaSiteKey { get; set; }

    public string? AdUnitPath { get; set; }

    public Uri? WebAppUrl { get; set; }

    public string? StatusPageSummaryUrl { get; set; }

    /// <summary>
    /// Zero is allowed and negative values fail validation. When configuration omits the key, the
    /// value is 30.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int MaxVoiceCallMinutes { get; set; } = 30;
}
