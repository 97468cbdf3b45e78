/*
 * Declares system-wide calls: main data for a user and host, a per-filial IP check for testing
 * access, and key/text lists for a named enum.
 */
using WE.Data.Models;
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    public interface IProgramService
    {
        Task<SystemDto> MainAsync(string curUserName, string hostAddress);
        Task<bool> AccessToTestingByIPAllowed(Guid filialId, string hostAddress, string? curUserName);
        Task<EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>> GetEnums(string name);
    }
}
