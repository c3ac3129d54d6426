namespace Quaremex.Domain;

/// <summary>Тип значения колонки.</summary>
public enum ColumnType
{
    /// <summary>
    /// Number is the default value of the enum.
    /// </summary>
    Number,
    Money,
    Time,
}
