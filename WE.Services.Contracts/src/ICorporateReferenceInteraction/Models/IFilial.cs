namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Филиал из корпоративных справочных данных
/// </summary>
public interface IFilial
{
    string Id { get; }
    string Name { get; }
}
