namespace Quaremex.Domain;

/// <summary>
/// Вид предмета.
/// </summary>
public enum ItemKind
{
    /// <summary>
    /// Assembly is the default value of the enum.
    /// </summary>
    Assembly,    // Сборка
    Part,        // Деталь
    Purchased,   // Покупное изделие
    Standard,    // Стандартное изделие
    Material,    // Материал
    Work,        // Работа
    Other,       // Прочее
}
