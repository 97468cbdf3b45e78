/*
 * Maps SequenceGraph to the SequenceGraphs table and links each row to three parents: a sequence
 * answer, a sequence option and a next test item. Only the link to the answer cascades on delete;
 * for the other two the database takes no action.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Граф последовательностей"
    /// </summary>
    internal sealed class DbSequenceGraphConfiguration : IEntityTypeConfiguration<SequenceGraph>
    {
        public DbSequenceGraphConfiguration()
        { }

        public void Configure(EntityTypeBuilder<SequenceGraph> builder)
        {
            builder.ToTable("SequenceGraphs");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("SequenceGraphId");

            builder.Property(p => p.Message).HasMaxLength(256);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
            // Deleting a SequenceAnswer deletes every SequenceGraph row that points to it through
            // SequenceAnswerId.
            builder.HasOne(p => p.SequenceAnswer)
                   .WithMany(t => t.Graphs)
                   .HasForeignKey(p => p.SequenceAnswerId)
                   .OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.SequenceOption)
                   .WithMany(t => t.Graphs)
                   .HasForeignKey(p => p.SequenceOptionId)
                   .OnDelete(DeleteBehavior.NoAction);
            // The foreign key here is NextTestItemId, which does not match the navigation name, so
            // it has to be named explicitly. Because this link uses NoAction, rows referencing an
            // item must be removed or repointed before that item is deleted.
            builder.HasOne(p => p.SequenceTestItem)
                   .WithMany(t => t.Graphs)
                   .HasForeignKey(p => p.NextTestItemId)
                   .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
