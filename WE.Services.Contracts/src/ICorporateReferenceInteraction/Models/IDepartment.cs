namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Подразделение из корпоративных справочных данных
/// </summary>
public interface IDepartment
{
    string Id { get; }
    string Name { get; }
    string FilialId { get; }
}
