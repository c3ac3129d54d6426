using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// The effective item for a position, how the substitution was selected, the applied conversion factor, and the
/// substitution group context that selected the effective item.
/// </summary>
public sealed record Resolution(
    Item Specified,
    Item Effective,
    decimal Factor,
    SubstitutionOrigin Origin,
    SubstitutionGroup? Group)
{
    /// <summary>
    /// Compared by Id, so two Item instances sharing an Id count as not substituted.
    /// </summary>
    public bool IsSubstituted => Specified.Id != Effective.Id;
}
