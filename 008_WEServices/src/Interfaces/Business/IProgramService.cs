using System.Net.Mail;
using WE.Data.Models;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Contracts.Logging;
using WE.Services.Contracts.Settings;

namespace WE.Services.Interfaces.Business
{
    public interface IProgramService
    {
        Task<SystemDto> MainAsync(string curUserName, string hostAddress);
        Task<bool> AccessToTestingByIPAllowed(Guid filialId, string hostAddress, string? curUserName);
        Task<EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>> GetEnums(string name);
    }
}
