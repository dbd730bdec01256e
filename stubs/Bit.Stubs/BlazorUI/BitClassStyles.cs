// Stand-in for Bit.BlazorUI: the class and style sets that part 001 passes to components.
namespace Bit.BlazorUI;

public class BitAccordionClassStyles
{
    public string? Root { get; set; }
    public string? Header { get; set; }
    public string? Actions { get; set; }
    public string? Description { get; set; }
}

public class BitDialogClassStyles
{
    public string? Message { get; set; }
}

public class BitNumberFieldClassStyles
{
    public string? Root { get; set; }
}

public class BitPersonaClassStyles
{
    public string? Root { get; set; }
    public string? DetailsContainer { get; set; }
    public string? PrimaryTextContainer { get; set; }
    public string? SecondaryTextContainer { get; set; }
}

public class BitPivotClassStyles
{
    public string? Root { get; set; }
    public string? Body { get; set; }
}

public class BitSearchBoxClassStyles
{
    public string? Root { get; set; }
}

public class BitVirtualizeClassStyles
{
    public string? Item { get; set; }
}
