using System.Globalization;
using Quaremex.Domain.Resources;

namespace Quaremex.Domain;

/// <summary>
/// Названия встроенных объектов проекта. Сохраняется нейтральная (инвариантная)
/// формулировка ресурса, а показывается формулировка на языке оболочки.
/// </summary>
public static class DefaultNames
{
    /// <summary>
    /// This is the resource name behind Scenario's default name, passed as the resource argument of
    /// Shown and Stored.
    /// </summary>
    public const string BaseScenario = "ScenarioBase";

    /// <summary>Имя ресурса с названием встроенной колонки по её ключу.</summary>
    public static string? OfColumn(string columnKey) => columnKey switch
    {
        ColumnDefinition.PriceKey => nameof(Strings.ColumnPrice),
        ColumnDefinition.AmountKey => nameof(Strings.ColumnAmount),
        ColumnDefinition.TimeKey => nameof(Strings.ColumnTime),
        ColumnDefinition.LabourKey => nameof(Strings.ColumnLabour),
        _ => null
    };

    /// <summary>
    /// Показ названия: нейтральная формулировка ресурса заменяется формулировкой
    /// на языке оболочки, своё название показывается как есть.
    /// </summary>
    public static string Shown(string? name, string? resource) =>
        resource is not null && name == Stored(resource)
            ? Current(resource)
            : name ?? string.Empty;

    /// <summary>
    /// Значение для сохранения: формулировка на языке оболочки заменяется нейтральной,
    /// своё название хранится как есть.
    /// </summary>
    public static string Stored(string? name, string? resource) =>
        resource is not null && name == Current(resource)
            ? Stored(resource)
            : name ?? string.Empty;

    /// <summary>
    /// ResourceManager returns null for an unknown resource name, despite the null-forgiving
    /// operator.
    /// </summary>
    internal static string Current(string resource) =>
        Strings.ResourceManager.GetString(resource, CultureInfo.CurrentUICulture)!;

    /// <summary>
    /// The invariant wording is what gets saved, so a file reads the same under any UI language.
    /// Shown and Stored convert between the two wordings, and a null name becomes an empty string.
    /// </summary>
    private static string Stored(string resource) =>
        Strings.ResourceManager.GetString(resource, CultureInfo.InvariantCulture)!;
}
