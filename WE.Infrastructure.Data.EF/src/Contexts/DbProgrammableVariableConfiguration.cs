/*
 * Stores ProgrammableVariable in the ProgrammableVariables table as a child of one programmable
 * option. It puts tight length limits on the name, value and description columns and cascades
 * deletes from the option.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProgrammableVariableConfiguration : IEntityTypeConfiguration<ProgrammableVariable>
{
    public void Configure(EntityTypeBuilder<ProgrammableVariable> builder)
    {
        builder
            .ToTable("ProgrammableVariables")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProgrammableVariableId");

        // Name and Value are both NOT NULL. Name is limited to 16 characters and Value to 32, so
        // longer input is rejected on save.
        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(16);

        builder
            .Property(p => p.Value).IsRequired()
            .HasMaxLength(32);

        builder
            .Property(p => p.Description)
            .HasMaxLength(128);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // Deleting an option removes its variables. Because options cascade from tasks, deleting a
        // task also removes them.
        builder
            .HasOne(p => p.ProgrammableOption)
            .WithMany(t => t.Variables)
            .HasForeignKey(p => p.ProgrammableOptionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
