using Avalonia.Data.Converters;

using Quaremex.Domain;
using Quaremex.IO.Export;

namespace Quaremex.App.Converters;

/// <summary>
/// The item kinds the way the export writes them, never as the enum's name.
/// </summary>
public static class ItemKindConverter
{
    /// <summary>
    /// Shares ExportModel.KindName, so the grid and the exported file name each kind alike.
    /// </summary>
    public static FuncValueConverter<ItemKind, string> Instance { get; } =
        new(ExportModel.KindName);
}
