/*
 * Represents a numbered ticket that belongs to one program and holds an ordered set of ticket
 * questions. Update changes only Num and records the editor through the base class. The program
 * link set by the constructor is not touched by Update.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Билет
    /// </summary>
    public sealed class Ticket : ChangedByEntity, INumbered
    {
        public int? Num { get; set; }

        public Guid ProgramId { get; set; }

        public Program Program { get; set; }

        public ICollection<TicketQuestion> Questions { get; set; } = new List<TicketQuestion>();

        public Ticket()
        {
        }

        public Ticket(int? num, Guid programId, string userHasChanged)
            : base(userHasChanged)
        {
            Num = num;
            ProgramId = programId;
        }

        public void Update(int? num, string userHasChanged)
        {
            Num = num;
            Update(userHasChanged);
        }
    }
}
