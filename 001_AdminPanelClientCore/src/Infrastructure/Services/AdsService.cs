using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Shows none: the ad service is not rebuilt, and no page of the client core has an ad.
/// </summary>
public class AdsService : IAdsService;
