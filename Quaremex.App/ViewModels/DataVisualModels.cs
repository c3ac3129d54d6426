namespace Quaremex.App.ViewModels;

/// <summary>A single data row of one of the fixed data tables.</summary>
public sealed record SummaryLine(
    string Code, string Name, string Kind, string Quantity,
    string Unit, string Price, string Amount, int Places);

/// <summary>A labelled value of the page bill of quantities.</summary>
public sealed record CostLine(string Label, string Value, bool IsStrong);
