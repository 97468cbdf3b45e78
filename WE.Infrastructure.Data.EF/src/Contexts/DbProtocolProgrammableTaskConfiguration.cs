/*
 * Maps ProtocolProgrammableTask to its own table, with a required, length-capped Name and a
 * cascading link to the protocol theme that owns it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbProtocolProgrammableTaskConfiguration : IEntityTypeConfiguration<ProtocolProgrammableTask>
    {
        public void Configure(EntityTypeBuilder<ProtocolProgrammableTask> builder)
        {
            builder
                .ToTable("ProtocolProgrammableTasks")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("ProtocolProgrammableTaskId");

            // IsRequired makes the column non-nullable, so saving a null Name fails at the
            // database. The 2048 limit shapes the column type, and EF Core itself does not check
            // length before saving.
            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(2048);

            builder
                .HasOne(p => p.ProtocolTheme)
                .WithMany(t => t.ProgrammableTasks)
                .HasForeignKey(p => p.ProtocolThemeId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
