/*
 * Contract for sending an IProtocol to a protocol store and for testing a store connection; both
 * take the connection on each call.
 */
namespace WE.Services.IProtocolStorageInteraction;

/// <summary>
/// Взаимодействие с хранилищем протоколов
/// </summary>
public interface IProtocolStorageInteractionService
{
    Task SendProtocolAsync(IProtocol protocol, IProtocolStorageConnection connection);

    Task TestProtocolStorageConnectionAsync(IProtocolStorageConnection connection);
}
