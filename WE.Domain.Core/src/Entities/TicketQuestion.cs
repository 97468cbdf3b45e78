/*
 * Links one question to one ticket with a position number, so the same question can appear in
 * several tickets. Only the constructor sets these fields; no method here changes them after
 * construction.
 */
using System;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Вопрос для билета
    /// </summary>
    public sealed class TicketQuestion : ChangedByEntity, INumbered
    {
        public int? Num { get; set; }

        public Guid QuestionId { get; set; }

        public Question Question { get; set; }

        public Guid TicketId { get; set; }

        public Ticket Ticket { get; set; }

        public TicketQuestion()
        {
        }

        public TicketQuestion(int? num, Guid questionId, Guid ticketId, string userHasChanged)
            : base (userHasChanged)
        {
            Num = num;
            QuestionId = questionId;
            TicketId = ticketId;
        }
    }
}
