/*
 * Maps Ticket to the Tickets table with the key column TicketId, and ties each ticket to a Program
 * through ProgramId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Билет"
    /// </summary>
    internal sealed class DbTicketConfiguration : IEntityTypeConfiguration<Ticket>
    {
        public DbTicketConfiguration()
        { }

        public void Configure(EntityTypeBuilder<Ticket> builder)
        {
            builder.ToTable("Tickets");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TicketId");

			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
			// Cascade means that deleting a Program deletes its tickets. Through the
			// TicketQuestion mapping, that delete also removes the tickets' question links.
			builder.HasOne(p => p.Program)
                   .WithMany(t => t.Tickets)
                   .HasForeignKey(p => p.ProgramId)
                   .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
