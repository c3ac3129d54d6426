using Avalonia.Data.Converters;
using Quaremex.Domain;
using Quaremex.IO.Export;

namespace Quaremex.App.Converters;

/// <summary>The kind of an item written out for people, not for a file.</summary>
public static class ItemKindConverter
{
    /// <summary>The same words the exports use, so a person never meets two names for one thing.</summary>
    public static FuncValueConverter<ItemKind, string> Instance { get; } =
        new(ExportModel.KindName);
}
