using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>A usage and the path to the root of the project (a fixed sequence of parents from the root to the containing item).</summary>
public sealed record UsagePlace(Item Parent, Usage Usage, IReadOnlyList<Item> Path)
{
    /// <summary>
    /// Joins root-first, and an empty path gives an empty string.
    /// </summary>
    public string Display => string.Join(" → ", Path.Select(item => item.Display));
}
