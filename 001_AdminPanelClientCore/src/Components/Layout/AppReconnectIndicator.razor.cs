/*
 * Supplies the string localizer that the markup uses for every reconnect and error message.
 */
using Microsoft.Extensions.Localization;
using AdminPanel.Shared.Resources;

namespace AdminPanel.Client.Core.Components.Layout;

public partial class AppReconnectIndicator
{
    [AutoInject] private IStringLocalizer<AppStrings> localizer = default!;
}
