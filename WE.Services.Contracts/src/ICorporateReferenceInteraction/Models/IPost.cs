namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Должность из корпоративных справочных данных
/// </summary>
public interface IPost
{
    string Id { get; }
    string Name { get; }
}
