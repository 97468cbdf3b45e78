/*
 * Stores ProgrammableTask in the ProgrammableTasks table with a required name, an unbounded
 * Algorithm column and an optional filial link. Deleting the filial clears FilialId instead of
 * removing the task.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProgrammableTaskConfiguration : IEntityTypeConfiguration<ProgrammableTask>
{
    public void Configure(EntityTypeBuilder<ProgrammableTask> builder)
    {
        builder
            .ToTable("ProgrammableTasks")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProgrammableTaskId");

        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(512);

        // The column type is set explicitly to text, so Algorithm has no length limit, unlike the
        // other string columns here.
        builder
            .Property(p => p.Algorithm)
            .HasColumnType("text");

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // When a filial is deleted, its tasks keep existing with FilialId set to null.
        builder
            .HasOne(p => p.Filial)
            .WithMany(t => t.ProgrammableTasks)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
