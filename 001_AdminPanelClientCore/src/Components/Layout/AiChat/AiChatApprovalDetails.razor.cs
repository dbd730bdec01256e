/*
 * Maps the pending tool name to a description and an icon-and-text consequences list, which the
 * markup renders only when the list is non-empty. Both fields are recomputed on every parameter
 * set, so a new tool or voice-call state replaces them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AdminPanel.Client.Core.Components.Layout.AiChat;

public partial class AiChatApprovalDetails : AppComponentBase
{
    /// <summary>
    /// The name of the tool whose approval is pending. Used to pick the description and consequences list.
    /// </summary>
    [Parameter]
    public string? ToolName { get; set; }

    /// <summary>
    /// When true, the consequences list for the destructive tool includes the extra
    /// "End voice call" line (the user is running hands-free voice mode and the destructive
    /// tool's flow tears that session down).
    /// </summary>
    [Parameter]
    public bool IsInVoiceCall { get; set; }

    private (string IconName, string Text)[] consequences = [];
    private string? description;

    protected override async Task OnParamsSetAsync()
    {
        if (ToolName == "ClearAppFiles")
        {
            description = Localizer["AiChatApprovalClearAppFilesDescription"];
            // The voice-call line is spread in only when IsInVoiceCall is true, giving four
            // entries instead of three.
            consequences =
            [
                ("SignOut", Localizer["AiChatApprovalClearAppFilesSignOut"]),
                ("Delete", Localizer["AiChatApprovalClearAppFilesDeleteConversation"]),
                ("Refresh", Localizer["AiChatApprovalClearAppFilesRestart"]),
                .. IsInVoiceCall
                    ? new[] { ("DeclineCall", (string)Localizer["AiChatApprovalClearAppFilesEndVoiceCall"]) }
                    : Array.Empty<(string, string)>(),
            ];
        }
        else
        {
            // Any other tool name, including null, clears both fields so nothing from an earlier
            // tool remains.
            description = null;
            consequences = [];
        }

        await base.OnParamsSetAsync();
    }
}
