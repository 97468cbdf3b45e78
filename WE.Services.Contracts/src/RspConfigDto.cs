/*
 * Schedule configuration that adds an Endpoint to the credentials and timing held by
 * ScheduleConfigDto. It implements IProtocolStorageConnection, so it can be passed to code written
 * against that interface.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services.Contracts;

public sealed class RspConfigDto
    : ScheduleConfigDto,
        IProtocolStorageConnection
{
    public RspConfigDto()
    {
    }

    public RspConfigDto(Guid id, string? userName, byte[]? password, string endpoint, string synchroTime,
        Days startLoadingDays, string? userHasChanged, DateTime dateOfChange)
        : base(id, userName, password, synchroTime, startLoadingDays, userHasChanged, dateOfChange)
    {
        Endpoint = endpoint;
    }

    public string Endpoint { get; set; }
}
