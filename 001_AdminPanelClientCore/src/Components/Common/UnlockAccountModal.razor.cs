/*
 * Unlocks another saved account on this device with its eight-character PIN. The parent supplies
 * the session and two callbacks. The PIN typed into PinInput is kept in pin, and either filling
 * the entry or pressing Confirm runs Unlock, which asks AuthManager to switch accounts. On success
 * OnResult gets true. On a wrong PIN the modal re-reads the other sessions to show the remaining
 * attempts and clears the entry. If the session has vanished, the modal switches to a forgotten
 * state that offers only sign-in. Closing reports false.
 */
using AdminPanel.Shared.Features.Identity.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Common;

public partial class UnlockAccountModal : AppComponentBase
{
    string? pin;
    /// <summary>
    /// Null until a PIN is rejected; after that it is 10 minus the session's failed attempts, so
    /// three failures leave 7.
    /// </summary>
    int? attemptsLeft;
    /// <summary>
    /// Set when the session is no longer among the other sessions. It hides Confirm and turns the
    /// sign-in button into the filled primary action.
    /// </summary>
    bool isForgotten;
    bool isUnlocking;
    bool CanUnlock => isUnlocking is false && pin?.Length is 8; // PIN length is 8

    PinInput? pinInput;

    [Parameter] public DeviceUserSessionDto UserSession { get; set; } = default!;
    [Parameter] public Action<bool> OnResult { get; set; } = default!;
    [Parameter] public Action OnSignInAgain { get; set; } = default!;

    async Task Unlock()
    {
        // Checked here because Unlock is reached both from Confirm and from a full entry.
        // isUnlocking is set before the first await, so a second call made while a switch is
        // pending returns early.
        if (CanUnlock is false) return;
        isUnlocking = true;

        bool wasSwitched;
        // The finally clears isUnlocking whether the switch succeeds, fails or throws, so the
        // buttons are re-enabled in every case.
        try
        {
            wasSwitched = await AuthManager.SwitchAccount(UserSession.UserId, pin!);
            if (wasSwitched)
            {
                OnResult?.Invoke(true);
                return;
            }
        }
        finally
        {
            isUnlocking = false;
        }

        // A false result means the PIN was rejected. The session list is read again to learn
        // whether the session still exists and how many attempts it has used.
        var userSessions = await AuthManager.GetOtherUserSessions();
        var userSession = userSessions.FirstOrDefault(us => us.UserId == UserSession.UserId);
        if (userSession is null)
        {
            isForgotten = true;
            return;
        }

        attemptsLeft = 10 - userSession.FailedPinAttempts;
        // Resets the entry and refocuses it for the next PIN.
        await pinInput!.Clear();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "b-dh7ihhbjmg");
        builder.OpenComponent<BitStack>(2);
        builder.AddComponentParameter(3, "Gap", "0");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(5);
        builder.AddComponentParameter(6, "Horizontal", true);
        builder.AddComponentParameter(7, "Gap", "0.75rem");
        builder.AddComponentParameter(8, "AutoHeight", true);
        builder.AddComponentParameter(9, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
        builder.AddComponentParameter(10, "Class", "header-stack");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\n\n        ");
        builder.OpenComponent<BitStack>(30);
        builder.AddComponentParameter(31, "Gap", "1.25rem");
        builder.AddComponentParameter(32, "Padding", "1.25rem 1rem");
        builder.AddComponentParameter(33, "HorizontalAlign", (BitAlignment?)BitAlignment.Center);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)RenderPinContent);
        builder.CloseComponent();
    }

    void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitPersona>(12);
        builder.AddComponentParameter(13, "Size", BitPersonaSize.Size40);
        // The profile image URL is resolved against the server's absolute address.
        builder.AddComponentParameter(14, "ImageUrl", UserSession.GetProfileImageUrl((Uri)AbsoluteServerAddress));
        builder.AddComponentParameter(15, "PrimaryText", UserSession.DisplayName);
        // Falls back to the phone number when the session has no email.
        builder.AddComponentParameter(16, "SecondaryText", UserSession.Email ?? UserSession.PhoneNumber);
        builder.AddComponentParameter(17, "Classes", new BitPersonaClassStyles
        {
            PrimaryTextContainer = "app-latin-digits",
            SecondaryTextContainer = "app-latin-digits"
        });
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\n\n            ");
        builder.OpenComponent<BitSpacer>(19);
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\n\n            ");
        builder.OpenComponent<BitButton>(21);
        builder.AddComponentParameter(22, "IconOnly", true);
        builder.AddComponentParameter(23, "Variant", (BitVariant?)BitVariant.Text);
        builder.AddComponentParameter(24, "Color", (BitColor?)BitColor.Tertiary);
        builder.AddComponentParameter(25, "IconName", "ChromeClose");
        // Closing reports false through the same callback that reports true on a successful
        // unlock.
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<bool>(this, () => OnResult?.Invoke(false)));
        builder.AddComponentParameter(27, "Title", (string)Localizer["Cancel"]);
        builder.AddComponentParameter(28, "AriaLabel", (string)Localizer["Cancel"]);
        builder.CloseComponent();
    }

    void RenderPinContent(RenderTreeBuilder builder)
    {
        // A forgotten session has no PIN to enter: it only says why and offers sign-in.
        if (isForgotten)
        {
            builder.OpenComponent<BitText>(35);
            builder.AddComponentParameter(36, "Typography", (BitTypography?)BitTypography.Body1);
            builder.AddComponentParameter(37, "Color", (BitColor?)BitColor.Error);
            builder.AddAttribute(38, "ChildContent", (RenderFragment)RenderTooManyWrongPins);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BitText>(39);
            builder.AddComponentParameter(41, "Typography", (BitTypography?)BitTypography.Subtitle1);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)RenderEnterPinTitle);
            builder.CloseComponent();

            builder.OpenComponent<PinInput>(47);
            builder.AddComponentParameter(48, "Value", pin);
            builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => SetPin(value!)));
            builder.AddComponentParameter(50, "OnFill", EventCallback.Factory.Create<string>(this, HandlePinFill));
            builder.AddComponentParameter(51, "AutoFocus", true);
            builder.AddComponentParameter(52, "IsLoading", isUnlocking);
            // After a rejected PIN the entry is marked invalid and tells how many attempts are left.
            builder.AddComponentParameter(53, "Invalid", attemptsLeft is not null);
            builder.AddComponentParameter(54, "Description", attemptsLeft is { } left ? (string)Localizer["WrongPinAttemptsLeft", left] : null);
            builder.AddComponentReferenceCapture(55, CapturePinInput);
            builder.CloseComponent();
        }

        builder.OpenComponent<BitStack>(56);
        builder.AddComponentParameter(57, "Horizontal", true);
        builder.AddComponentParameter(58, "AutoHeight", true);
        builder.AddComponentParameter(59, "Gap", "0.5rem");
        builder.AddComponentParameter(60, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
        builder.AddComponentParameter(61, "Class", "actions-stack");
        builder.AddAttribute(62, "ChildContent", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    void RenderEnterPinTitle(RenderTreeBuilder builder)
    {
        builder.AddContent(40, (string)Localizer["EnterPinTitle"]);
    }

    void RenderTooManyWrongPins(RenderTreeBuilder builder)
    {
        builder.AddContent(46, (string)Localizer["TooManyWrongPins"]);
    }

    /// <summary>
    /// Ignores the filled value and runs Unlock on pin, so it does nothing unless CanUnlock already
    /// holds.
    /// </summary>
    async Task HandlePinFill(string value)
    {
        await Unlock();
    }

    void SetPin(string value)
    {
        pin = value;
    }

    /// <summary>
    /// Keeps the PinInput reference that Unlock needs to clear the entry after a rejected PIN.
    /// </summary>
    void CapturePinInput(object value)
    {
        pinInput = (PinInput)value;
    }

    void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitButton>(64);
        builder.AddComponentParameter(65, "Variant", (BitVariant?)(isForgotten ? BitVariant.Fill : BitVariant.Text));
        builder.AddComponentParameter(66, "Color", (BitColor?)(isForgotten ? BitColor.Primary : BitColor.Tertiary));
        // The sign-in button stays visible in every state but is disabled while a switch is
        // pending.
        builder.AddComponentParameter(67, "Disabled", isUnlocking);
        builder.AddComponentParameter(68, "ButtonType", (BitButtonType?)BitButtonType.Button);
        builder.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<bool>(this, () => OnSignInAgain?.Invoke()));
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(71, (string)Localizer[isForgotten ? "SignIn" : "SignInAgainToRemovePin"]);
        }));
        builder.CloseComponent();

        if (isForgotten is false)
        {
            builder.OpenComponent<BitSpacer>(72);
            builder.CloseComponent();
            builder.OpenComponent<BitButton>(73);
            builder.AddComponentParameter(74, "Loading", isUnlocking);
            // Confirm stays disabled until eight characters are present and no unlock is running.
            builder.AddComponentParameter(75, "Disabled", CanUnlock is false);
            builder.AddComponentParameter(76, "ButtonType", (BitButtonType?)BitButtonType.Button);
            builder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(Unlock)));
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(79, (string)Localizer["Confirm"]);
            }));
            builder.CloseComponent();
        }
    }
}
