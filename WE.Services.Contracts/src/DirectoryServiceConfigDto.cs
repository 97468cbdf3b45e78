/*
 * Schedule configuration with no fields of its own; its full constructor only forwards the id,
 * credentials, synchronisation time, loading days and change stamp to ScheduleConfigDto.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DirectoryServiceConfigDto
    : ScheduleConfigDto
{
    public DirectoryServiceConfigDto()
    {
    }

    public DirectoryServiceConfigDto(Guid id, string? userName, byte[]? password, string synchroTime,
        Days startLoadingDays, string? userHasChanged, DateTime dateOfChange)
        : base(id, userName, password, synchroTime, startLoadingDays, userHasChanged, dateOfChange)
    {
    }
}
