namespace Quaremex.Domain;

/// <summary>
/// Направление замены в группе подбора.
/// </summary>
public enum SubstitutionDirection
{
    /// <summary>
    /// Both is the default value of the enum.
    /// </summary>
    Both,              // замена в обе стороны
    ReplacesBaseOnly,  // аналог только заменяет базовое изделие
}

/// <summary>
/// Правило выбора варианта в группе подбора.
/// </summary>
public enum SubstitutionRule
{
    /// <summary>
    /// Base is the default value of the enum.
    /// </summary>
    Base,         // всегда исходное изделие
    MinimumPrice, // минимальная цена
    Priority,     // по приоритету
    Availability, // по наличию
}
