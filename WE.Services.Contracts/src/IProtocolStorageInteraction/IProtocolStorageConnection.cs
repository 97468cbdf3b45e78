namespace WE.Services.IProtocolStorageInteraction;

/// <summary>
/// Параметры подключения к хранилищу протоколов
/// </summary>
public interface IProtocolStorageConnection
{
    string Endpoint { get; set; }

    string? UserName { get; set; }

    string? Password { get; set; }
}
