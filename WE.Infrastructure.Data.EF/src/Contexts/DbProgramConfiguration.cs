/*
 * Stores Program in the Programs table with a required name of up to 512 characters. It has three
 * optional parents: a filial, a department and a testing regulation. Deleting any of these parents
 * keeps the program and only clears the matching foreign key.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProgramConfiguration : IEntityTypeConfiguration<Program>
{
    public void Configure(EntityTypeBuilder<Program> builder)
    {
        builder
            .ToTable("Programs")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProgramId");

        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(512);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // SetNull clears FilialId on the programs when their filial is deleted, and the programs
        // themselves survive.
        builder
            .HasOne(p => p.Filial)
            .WithMany(t => t.Programs)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
        
        builder
            .HasOne(p => p.Department)
            .WithMany(t => t.Programs)
            .HasForeignKey(p => p.DepartmentId)
            .OnDelete(DeleteBehavior.SetNull);
        
        // The testing regulation link works the same way: a deleted regulation leaves programs
        // with a null TestingRegulationId.
        builder
            .HasOne(p => p.TestingRegulation)
            .WithMany(t => t.Programs)
            .HasForeignKey(p => p.TestingRegulationId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
