using System.Globalization;

namespace Bit.BlazorUI;

// Stand-in for Bit.BlazorUI's chart configuration: the members that part 001 sets.
public enum BitChartType { Line }

public enum BitChartFillMode { Origin }

public enum BitChartScaleType { Linear }

public class BitChartConfig
{
    public BitChartType Type { get; set; }
    public BitChartOptions Options { get; set; } = new();
    public BitChartData Data { get; set; } = new();
}

public class BitChartOptions
{
    public bool MaintainAspectRatio { get; set; } = true;
    public CultureInfo? Culture { get; set; }
    public BitChartPlugins Plugins { get; set; } = new();
    public Dictionary<string, BitChartScaleOptions> Scales { get; } = [];
}

public class BitChartPlugins
{
    public BitChartLegendOptions Legend { get; set; } = new();
    public BitChartTooltipOptions Tooltip { get; set; } = new();
}

public class BitChartLegendOptions
{
    public BitPlacement? Placement { get; set; }
}

public class BitChartTooltipOptions
{
    // Formats a point's value for its dataset.
    public Func<BitChartDataset, double, string>? LabelFormatter { get; set; }
}

public class BitChartScaleOptions
{
    public string? Id { get; set; }
    public BitChartScaleType Type { get; set; }
    public bool BeginAtZero { get; set; }
    public BitChartTicks Ticks { get; set; } = new();
}

public class BitChartTicks
{
    // Formats a tick's value, given its index.
    public Func<double, int, string>? Callback { get; set; }
    public int? MaxTicksLimit { get; set; }
}

public class BitChartData
{
    public List<string> Labels { get; set; } = [];
    public List<BitChartDataset> Datasets { get; set; } = [];
}

public class BitChartDataset
{
    public string? Label { get; set; }
    public List<double?> Data { get; set; } = [];
    public BitChartFillMode? Fill { get; set; }
    public double Tension { get; set; }
    public double BorderWidth { get; set; }
    public double PointRadius { get; set; }
    public double[]? BorderDash { get; set; }
}
