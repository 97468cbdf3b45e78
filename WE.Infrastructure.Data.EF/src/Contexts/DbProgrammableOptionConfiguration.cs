/*
 * Stores ProgrammableOption in the ProgrammableOptions table as a child of one programmable task.
 * Its rows are deleted together with that task.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProgrammableOptionConfiguration : IEntityTypeConfiguration<ProgrammableOption>
{
    public void Configure(EntityTypeBuilder<ProgrammableOption> builder)
    {
        builder
            .ToTable("ProgrammableOptions")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProgrammableOptionId");

        // FileExtension is capped at 8 characters.
        builder
            .Property(p => p.FileExtension)
            .HasMaxLength(8);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // Cascade here also reaches the option's variables, because ProgrammableVariable cascades
        // from its option.
        builder
            .HasOne(p => p.ProgrammableTask)
            .WithMany(t => t.Options)
            .HasForeignKey(p => p.ProgrammableTaskId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
