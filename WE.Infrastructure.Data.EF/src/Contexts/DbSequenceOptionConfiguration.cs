/*
 * Maps SequenceOption to its table, with two optional capped columns and a cascading link to its
 * sequence task.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbSequenceOptionConfiguration : IEntityTypeConfiguration<SequenceOption>
    {
        public void Configure(EntityTypeBuilder<SequenceOption> builder)
        {
            builder
                .ToTable("SequenceOptions")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("SequenceOptionId");

            builder
                .Property(p => p.FileExtension)
                .HasMaxLength(8);

            builder
                .Property(p => p.UserHasChanged)
                .HasMaxLength(256);

            // Deleting a sequence task removes its options here and its test items in their own
            // configuration, so both kinds of child go with the task.
            builder
                .HasOne(p => p.SequenceTask)
                .WithMany(t => t.Options)
                .HasForeignKey(p => p.SequenceTaskId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
