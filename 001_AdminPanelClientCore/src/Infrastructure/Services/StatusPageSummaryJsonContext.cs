#nullable enable

namespace AdminPanel.Client.Core.Infrastructure.Services
{
using System.Text.Json.Serialization;

    /// <summary>
    /// JSON serializer context for StatusPageSummary.
    /// This provides compile-time type information for AOT scenarios.
    /// </summary>
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower)]
    [JsonSerializable(typeof(StatusPageSummary))]
    public partial class StatusPageSummaryJsonContext : JsonSerializerContext
    {
    }
}
