/*
 * Names the eight specification sections in declared order, numbered from zero.
 */
namespace Quaremex.Domain;

/// <summary>Раздел спецификации.</summary>
public enum EskdSection
{
    Documentation,
    Complexes,
    Assemblies,
    Parts,
    StandardProducts,
    OtherProducts,
    Materials,
    Kits,
}
