/*
 * Maps SequenceTestItem to its table, with a required Name, an optional UserHasChanged column and
 * a cascading link to its sequence task.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbSequenceTestItemConfiguration : IEntityTypeConfiguration<SequenceTestItem>
    {
        public void Configure(EntityTypeBuilder<SequenceTestItem> builder)
        {
            builder
                .ToTable("SequenceTestItems")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("SequenceTestItemId");

            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(2048);

            builder
                .Property(p => p.UserHasChanged)
                .HasMaxLength(256);

            // Deleting a task removes its test items, and each removed item in turn removes its
            // sequence answers. One task deletion therefore clears the whole tree below it.
            builder
                .HasOne(p => p.SequenceTask)
                .WithMany(t => t.TestItems)
                .HasForeignKey(p => p.SequenceTaskId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
