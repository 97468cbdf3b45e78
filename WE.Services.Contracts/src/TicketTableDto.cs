/*
 * Extends a ticket with its program name and question count; both are get-only and set only by
 * this constructor.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class TicketTableDto : TicketDto
{
    public string ProgramName { get; }
    public int QuestCount { get; }

    public TicketTableDto() { }

    public TicketTableDto(Guid id, int? num, Guid programId, string programName, 
        string userHasChanged, DateTime dateOfChange, int questCount) : base(id, num, programId, userHasChanged, dateOfChange)
    {
        QuestCount = questCount;
        ProgramName = programName;
    }
}
