/*
 * Stores ProgramModule in the ProgramModules table as a link row between a program and a module.
 * Both foreign keys cascade, so the row is removed when either its program or its module is
 * deleted.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProgModuleConfiguration : IEntityTypeConfiguration<ProgramModule>
{
    public void Configure(EntityTypeBuilder<ProgramModule> builder)
    {
        builder
            .ToTable("ProgramModules")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProgramModuleId");

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // Together with the module relationship below, this gives a many-to-many mapping between
        // programs and modules, with navigations on both sides.
        builder
            .HasOne(p => p.Program)
            .WithMany(t => t.Modules)
            .HasForeignKey(p => p.ProgramId)
            .OnDelete(DeleteBehavior.Cascade);
        
        builder
            .HasOne(p => p.Module)
            .WithMany(t => t.Programs)
            .HasForeignKey(p => p.ModuleId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
