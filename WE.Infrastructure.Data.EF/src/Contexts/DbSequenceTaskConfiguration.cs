/*
 * Maps SequenceTask to its table, with a required Name of up to 512 characters and a link to a
 * Filial that is set to null rather than deleted when the Filial is removed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbSequenceTaskConfiguration : IEntityTypeConfiguration<SequenceTask>
    {
        public void Configure(EntityTypeBuilder<SequenceTask> builder)
        {
            builder
                .ToTable("SequenceTasks")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("SequenceTaskId");

            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(512);

            builder
                .Property(p => p.UserHasChanged)
                .HasMaxLength(256);

            // Tasks outlive their Filial, but deleting a task still cascades to its options and
            // test items through their own configurations.
            builder
                .HasOne(p => p.Filial)
                .WithMany(t => t.SequenceTasks)
                .HasForeignKey(p => p.FilialId)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
