// Stand-in for Bit.BlazorUI: the enums and constants that part 001 uses, with the values it names.
namespace Bit.BlazorUI;

public enum BitAccentColorFirstPaintStrategy { QueryCookieThenLocalStorageAndCookieThenSystemSettings }

public enum BitAccentColorPersistence { LocalStorageAndCookie }

public enum BitAlignment { Start, End, Center, SpaceBetween, Stretch }

public enum BitButtonType { Button }

public enum BitColor { Primary, Tertiary, Info, Success, Warning, Error, SecondaryForeground, PrimaryBackground }

public enum BitColorKind { Secondary }

public enum BitDir { Ltr, Rtl, Auto }

public enum BitFontWeight { Semibold }

public enum BitInputMode { Numeric, Text }

public enum BitInputType { Number, Text }

[Flags]
public enum BitLinkRels { NoOpener = 1 }

public enum BitPersonaPresence { Offline, Away, Online }

public enum BitPersonaSize { Size40, Size72 }

public enum BitPlacement { Top, End, Right }

public enum BitSize { Small, Large }

public enum BitTextAlign { Center }

public enum BitTypography { H3, H4, H5, H6, Subtitle1, Subtitle2, Body1, Body2, Caption1 }

public enum BitVariant { Fill, Outline, Text }

public static class BitIconName
{
    public const string ErrorBadge = nameof(ErrorBadge);
    public const string PlugDisconnected = nameof(PlugDisconnected);
}

// The accent colour settings of Bit.BlazorUI's extras.
public class BitAccentColorOptions
{
    public BitAccentColorFirstPaintStrategy FirstPaintStrategy { get; set; }
    public BitAccentColorPersistence Persistence { get; set; }
}

// The CSS class of an enum value: BitColor.SecondaryForeground with "bit-color-" gives
// "bit-color-secondaryforeground".
internal static class BitCss
{
    public static string? Of(string prefix, Enum? value) => value is null ? null : prefix + value.ToString().ToLowerInvariant();

    // Joins the non-empty parts with spaces.
    public static string Join(params string?[] parts) => string.Join(' ', parts.Where(p => !string.IsNullOrWhiteSpace(p)));
}
