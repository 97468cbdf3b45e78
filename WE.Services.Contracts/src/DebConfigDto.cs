/*
 * Schedule configuration that passes credentials, synchronisation time and loading days to
 * ScheduleConfigDto. Beside those it keeps an endpoint, a parameters string and the filial it
 * belongs to, by id and name. The parameterless constructor leaves these four unset.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DebConfigDto
    : ScheduleConfigDto
{
    public DebConfigDto()
    {
    }

    public DebConfigDto(Guid id, string? userName, byte[]? password, string? endpoint, string parameters,
        string synchroTime, Days startLoadingDays, Guid? filialId, string? filialName, string? userHasChanged,
        DateTime dateOfChange)
        : base(id, userName, password, synchroTime, startLoadingDays, userHasChanged, dateOfChange)
    {
        Endpoint = endpoint;
        FilialId = filialId;
        FilialName = filialName;
        Parameters = parameters;
    }

    public string Parameters { get; set; }
    
    public string Endpoint { get; set; }

    public Guid? FilialId { get; set; }

    public string FilialName { get; set; }
}
