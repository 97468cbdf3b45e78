namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Все корпоративные справочные данные одной выгрузки
/// </summary>
public interface IReference
{
    IEnumerable<IUser> Users { get; }
    IEnumerable<IDepartment> Departments { get; }
    IEnumerable<IPost> Posts { get; }
}
