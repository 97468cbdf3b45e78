namespace WE.Services.Contracts;

/// <summary>
/// Иерархическая модель данных
/// </summary>
public interface IHierarchy
{
    /// <summary>
    /// Идентификатор объекта
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Уникальный номер объекта
    /// </summary>
    public int? Num { get; set; }

    /// <summary>
    /// Номер элемента (строковый: XX.YY.ZZ)
    /// </summary>
    public string? FullNum { get; set; }

    /// <summary>
    /// Идентификатор родителя
    /// </summary>
    public Guid? ParentId { get; set; }
}
