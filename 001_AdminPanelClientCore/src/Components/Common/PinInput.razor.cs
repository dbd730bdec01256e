/*
 * Renders an eight-box code entry with a button under it that switches the entry and its on-screen
 * keyboard hint between digits and letters. The typed value goes straight to the parent through ValueChanged,
 * and a full entry raises OnFill. This component keeps only three things: the keyboard mode, a key
 * used to rebuild the entry, and a reference to the entry. Clear and Focus are public so a parent
 * can reset the entry after a rejected code and put the caret back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Common;

public class PinInput : AppComponentBase
{
    /// <summary>
    /// Passed as the render key of the code entry. Changing it makes Blazor discard the old entry
    /// instance and build a new one, which drops anything typed into it.
    /// </summary>
    int otpKey;

    /// <summary>
    /// Chooses between text and numeric input mode, and decides which label the toggle button
    /// shows.
    /// </summary>
    bool useLetters;
    /// <summary>
    /// Set by the reference capture on each render. Focus reads it, so it is null before the first
    /// render.
    /// </summary>
    BitOtpInput? otpInput;

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    [Parameter] public EventCallback<string> OnFill { get; set; }

    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public bool Invalid { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public bool AutoFocus { get; set; }

    /// <summary>
    /// Bumps the key to rebuild the entry, tells the parent the value is now null, re-renders, then
    /// focuses the box for the current value.
    /// </summary>
    public async Task Clear()
    {
        otpKey++;
        await ValueChanged.InvokeAsync(null);
        StateHasChanged();
        await Focus();
    }

    public async Task Focus()
    {
        // Yields first so a pending render can finish and the reference capture can point otpInput
        // at the rebuilt entry before its boxes are read.
        await Task.Yield();
        // Focuses the box after the last typed character, capped at the last box: no value gives
        // 0, "123" gives 3, and eight characters give 7.
        int index = Math.Min(Value?.Length ?? 0, 7); // PIN length is 8
        await otpInput!.InputElements[index].FocusAsync();
    }

    async Task ToggleKeyboard()
    {
        useLetters = !useLetters;
        await Focus();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(0);
        builder.AddComponentParameter(1, "HorizontalAlign", (BitAlignment?)BitAlignment.Center);
        builder.AddComponentParameter(2, "Gap", "0.5rem");
        builder.AddComponentParameter(3, "AutoHeight", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<BitOtpInput>(5);
            stackBuilder.AddComponentParameter(6, "Value", Value);
            stackBuilder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string?>(this, ValueChanged));
            stackBuilder.AddComponentParameter(8, "AutoFocus", AutoFocus);
            stackBuilder.AddComponentParameter(9, "NoValidate", true);
            stackBuilder.AddComponentParameter(10, "Sequential", true);
            stackBuilder.AddComponentParameter(11, "NormalizeDigits", true);
            stackBuilder.AddComponentParameter(12, "NoSmsAutoFill", true);
            stackBuilder.AddComponentParameter(13, "Length", 8); // PIN length is 8
            stackBuilder.AddComponentParameter(14, "Type", (BitInputType?)(useLetters ? BitInputType.Text : BitInputType.Number));
            stackBuilder.AddComponentParameter(15, "InputMode", (BitInputMode?)(useLetters ? BitInputMode.Text : BitInputMode.Numeric));
            stackBuilder.AddComponentParameter(16, "Invalid", Invalid);
            stackBuilder.AddComponentParameter(17, "Loading", IsLoading);
            stackBuilder.AddComponentParameter(18, "Label", Label);
            stackBuilder.AddComponentParameter(19, "Description", Description);
            stackBuilder.AddComponentParameter(20, "OnFill", EventCallback.Factory.Create<string>(this, OnFill));
            stackBuilder.SetKey(otpKey);
            stackBuilder.AddComponentReferenceCapture(21, value => otpInput = (BitOtpInput)value);
            stackBuilder.CloseComponent();
            stackBuilder.AddMarkupContent(22, "\n\n    ");
            stackBuilder.OpenComponent<BitButton>(23);
            stackBuilder.AddComponentParameter(24, "Variant", (BitVariant?)BitVariant.Text);
            stackBuilder.AddComponentParameter(25, "Size", (BitSize?)BitSize.Small);
            stackBuilder.AddComponentParameter(26, "ButtonType", (BitButtonType?)BitButtonType.Button);
            stackBuilder.AddComponentParameter(27, "IconName", "KeyboardClassic");
            // The toggle is a plain button rather than a submit button, so pressing it inside a
            // form does not submit the form.
            stackBuilder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(ToggleKeyboard)));
            stackBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(30, (string)Localizer[useLetters ? "PinUseDigits" : "PinUseLetters"]);
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
