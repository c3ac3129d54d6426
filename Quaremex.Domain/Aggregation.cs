namespace Quaremex.Domain;

/// <summary>Как сводятся значения колонки.</summary>
public enum Aggregation
{
    /// <summary>
    /// None is the default value of the enum.
    /// </summary>
    None,
    Sum,
    Rollup,
    Maximum,
    Minimum,
    Average,
}
