/*
 * Contract for reading corporate reference data from the source an IConnection describes: a
 * connection test, one call returning users, departments and posts together, and separate calls
 * per list. Filials come only from their own call.
 */
using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Services.ICorporateReferenceInteraction;

/// <summary>
/// Взаимодействие с источником корпоративных справочных данных
/// </summary>
public interface ICorporateReferenceInteractionService
{
    Task TestConnectionAsync(IConnection config);

    Task<IReference> GetAllAsync(IConnection configuration);

    Task<IEnumerable<IDepartment>> GetDepartmentsAsync(IConnection configuration);

    Task<IEnumerable<IFilial>> GetFilialsAsync(IConnection configuration);

    Task<IEnumerable<IPost>> GetPostsAsync(IConnection configuration);

}
