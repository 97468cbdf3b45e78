/*
 * Maps TicketQuestion, a link row between one Ticket and one Question, to the TicketQuestions
 * table with the key column TicketQuestionId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Вопрос билета"
    /// </summary>
    internal sealed class DbTicketQuestionConfiguration : IEntityTypeConfiguration<TicketQuestion>
    {
        public DbTicketQuestionConfiguration()
        { }

        public void Configure(EntityTypeBuilder<TicketQuestion> builder)
        {
            builder.ToTable("TicketQuestions");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TicketQuestionId");

			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
			// Both links cascade, so a row is removed when either its Question or its Ticket is
			// deleted. On the Question side the collection is named Tickets, and on the Ticket
			// side it is named Questions.
			builder.HasOne(p => p.Question)
                   .WithMany(t => t.Tickets)
                   .HasForeignKey(p => p.QuestionId)
                   .OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.Ticket)
                   .WithMany(t => t.Questions)
                   .HasForeignKey(p => p.TicketId)
                   .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
