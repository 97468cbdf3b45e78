namespace WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Параметры подключения к источнику корпоративных справочных данных
/// </summary>
public interface IConnection
{
    string Endpoint { get; set; }
}
