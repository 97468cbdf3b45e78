namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Работник из корпоративных справочных данных
/// </summary>
public interface IUser
{
    string Id { get; }
    string Surname { get; }
    string Firstname { get; }
    string Middlename { get; }
    string PostId { get; }
    string DepartmentId { get; }
    string FilialId { get; }
}
