using Avalonia.Data.Converters;

namespace Quaremex.App.Converters;

/// <summary>
/// A unit for display, spelled the way it is read
/// (<see cref="Quaremex.Domain.Units.Shown"/>).
/// </summary>
public static class UnitConverter
{
    /// <summary>
    /// Built from a single function, so it only formats the unit for display and leaves the stored
    /// text as it is.
    /// </summary>
    public static FuncValueConverter<string, string> Instance { get; } =
        new(Quaremex.Domain.Units.Shown);
}
