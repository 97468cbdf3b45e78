/*
 * Represents a ticket with an optional number and its program id, plus change tracking from
 * ChangedDto.
 */
using System;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class TicketDto : ChangedDto
{
    public int? Num { get; set; }
    public Guid ProgramId { get; set; }

    public TicketDto() { }

    public TicketDto(Guid id, int? num, Guid programId,  string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        Num = num;
        ProgramId = programId;
    }
}
