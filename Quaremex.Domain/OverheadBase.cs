namespace Quaremex.Domain;

/// <summary>От чего считать накладные расходы.</summary>
public enum OverheadBase
{
    /// <summary>Вся прямая себестоимость.</summary>
    DirectCost,

    /// <summary>Только работа.</summary>
    LabourOnly,
}
