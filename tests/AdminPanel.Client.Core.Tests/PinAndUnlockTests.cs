/*
 * Exercises the eight-box PIN entry and the unlock-account modal. Typing goes through one input
 * event per box. The modal's fake server answers switch requests by PIN and reports the session's
 * failed attempts from a counter the test raises to make the session count as forgotten. The
 * modal's outcomes are collected as the booleans passed to OnResult.
 */
using AdminPanel.Client.Core.Components.Common;
using AdminPanel.Shared.Features.Identity.Dtos;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace AdminPanel.Client.Core.Tests;

public class PinAndUnlockTests : ClientCoreContext
{
    /// <summary>
    /// One user id shared by the modal's session and the fake server's session list, so the
    /// failed-attempt count belongs to the same session.
    /// </summary>
    private static readonly Guid Grace = Guid.NewGuid();

    /// <summary>
    /// Sends one input event per character to the box at the same index, so pin must not be longer
    /// than the number of boxes.
    /// </summary>
    private static async Task Type<T>(IRenderedComponent<T> component, string pin)
        where T : IComponent
    {
        for (var i = 0; i < pin.Length; i++)
        {
            await component.FindAll("input")[i].InputAsync(new ChangeEventArgs { Value = pin[i].ToString() });
        }
    }

    [Fact]
    public async Task PinInputHasEightBoxesSwitchesKeyboardsClearsAndRaisesOnFill()
    {
        string? value = null, filled = null;
        IRenderedComponent<PinInput>? input = null;
        // ValueChanged re-renders with the new value, as a two-way binding parent would, and keeps
        // it in value.
        input = Render<PinInput>(parameters => parameters
            .Add(p => p.ValueChanged, text => input!.Render(bound => bound.Add(p => p.Value, value = text)))
            .Add(p => p.OnFill, text => filled = text));

        Assert.Equal(8, input.FindAll("input").Count);
        Assert.Equal("numeric", input.Find("input").GetAttribute("inputmode"));
        Assert.Equal("number", input.Find("input").GetAttribute("type"));
        // The button switches the boxes from numeric to text entry, and its label then offers the
        // way back.
        input.Find("button").Click();
        Assert.Equal("text", input.Find("input").GetAttribute("inputmode"));
        Assert.Equal("text", input.Find("input").GetAttribute("type"));
        Assert.Contains("Use digits", input.Find("button").TextContent);

        // Letters are accepted in text mode, and filling all eight boxes raises OnFill with the
        // whole PIN.
        await Type(input, "ab12cd34");
        Assert.Equal("ab12cd34", value);
        Assert.Equal("ab12cd34", filled);

        // Clear runs on the dispatcher; it reports a null value and blanks every box.
        await input.InvokeAsync(() => input.Instance.Clear());
        Assert.Null(value);
        Assert.All(input.FindAll("input"), box => Assert.Equal("", box.GetAttribute("value")));
    }

    private IRenderedComponent<UnlockAccountModal> Modal(Action<bool> onResult, Action? onSignInAgain = null)
        => Render<UnlockAccountModal>(parameters => parameters
            .Add(m => m.UserSession, new DeviceUserSessionDto { UserId = Grace, DisplayName = "Grace Hopper", Email = "grace@example.com" })
            .Add(m => m.OnResult, onResult)
            .Add(m => m.OnSignInAgain, onSignInAgain ?? (() => { })));

    [Fact]
    public async Task UnlockAccountModalSwitchesOnTheRightPinCountsWrongOnesForgetsAndCloses()
    {
        var results = new List<bool>();
        var failures = 3;
        // Only "12345678" yields a token; any other PIN gets a null answer, which counts as wrong.
        Server.Answer("Identity/SwitchAccount", request => request.Body<SwitchAccountRequestDto>().Pin == "12345678" ? new SignInResponseDto { AccessToken = "e30.e30.x" } : null);
        // Below 10 failures the session is listed with the counter; at 10 the list is empty, which
        // the modal treats as the session forgotten.
        Server.Answer("Identity/GetOtherUserSessions", _ => failures < 10 ? new[] { new DeviceUserSessionDto { UserId = Grace, FailedPinAttempts = failures } } : []);
        var modal = Modal(results.Add);

        // A wrong PIN: the attempts left show and the entry is cleared.
        await Type(modal, "87654321");
        // With 3 failures recorded, 10 - 3 leaves 7 attempts.
        modal.WaitForAssertion(() => Assert.Contains("Wrong PIN: 7 attempts left.", modal.Markup));
        Assert.All(modal.FindAll("input"), box => Assert.Equal("", box.GetAttribute("value")));

        // The right PIN switches the account and reports true.
        await Type(modal, "12345678");
        modal.WaitForAssertion(() => Assert.Equal([true], results));
        // The returned token is written to local storage under "access_token".
        Assert.Contains(JSInterop.Invocations["localStorage.setItem"], call => (string)call.Arguments[0]! == "access_token");

        // A session forgotten after ten wrong PINs offers only sign-in.
        failures = 10;
        var forgotten = Modal(results.Add);
        await Type(forgotten, "00000000");
        forgotten.WaitForAssertion(() => Assert.Contains("Too many wrong PINs", forgotten.Markup));
        // A forgotten session loses its PIN boxes, and Sign in is the only action left.
        Assert.Empty(forgotten.FindAll("input"));
        Assert.Equal(["Sign in"], forgotten.FindAll(".actions-stack button").Select(button => button.TextContent.Trim()));

        // Closing reports false.
        forgotten.Find("button[title='Cancel']").Click();
        Assert.Equal([true, false], results);
    }
}
