/*
 * Schedule configuration that adds an Endpoint to the credentials, synchronisation time and
 * loading days held by ScheduleConfigDto. It implements IConnection, so it can be handed to code
 * written against that interface.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;
using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Services.Contracts
{
    public sealed class CsZupConfigDto
        : ScheduleConfigDto,
            IConnection
    {
        public CsZupConfigDto()
        {
        }

        public CsZupConfigDto(Guid id, string? userName, byte[]? password, string endpoint,
            string synchroTime, Days startLoadingDays, string? userHasChanged,
            DateTime dateOfChange)
                : base(id, userName, password, synchroTime, startLoadingDays, userHasChanged, dateOfChange)
        {
            Endpoint = endpoint;
        }

        public string Endpoint { get; set; }
    }
}
