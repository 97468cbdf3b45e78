/*
 * Maps ModuleSequenceTask, a join row linking a Module to a SequenceTask, with a Grp text column
 * capped at 128 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbModuleSequenceTaskConfiguration : IEntityTypeConfiguration<ModuleSequenceTask>
    {
        public void Configure(EntityTypeBuilder<ModuleSequenceTask> builder)
        {
            builder.ToTable("ModuleSequenceTasks").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ModuleSequenceTaskId");
            // This uses the same 128-character cap as Grp in ModuleDocuments.
            builder.Property(p => p.Grp).HasMaxLength(128);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Both links cascade: deleting a SequenceTask or a Module deletes its join rows here,
            // but never the entity on the other side.
            builder.HasOne(p => p.SequenceTask).WithMany(t => t.Modules).HasForeignKey(p => p.SequenceTaskId).OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.Module).WithMany(t => t.SequenceTasks).HasForeignKey(p => p.ModuleId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
