/*
 * Stores ModuleProgrammableTask in the ModuleProgrammableTasks table as a link row between a
 * module and a programmable task. It adds length limits to two text columns, and it cascades
 * deletes from both parents so no link row outlives either end.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbModuleProgrammableTaskConfiguration : IEntityTypeConfiguration<ModuleProgrammableTask>
{
    public void Configure(EntityTypeBuilder<ModuleProgrammableTask> builder)
    {
        builder
            .ToTable("ModuleProgrammableTasks")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ModuleProgrammableTaskId");

        // Grp is capped at 128 characters. Saving a longer value fails in the database.
        builder
            .Property(p => p.Grp)
            .HasMaxLength(128);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // Deleting a programmable task deletes its module links, and the modules stay.
        builder
            .HasOne(p => p.ProgrammableTask)
            .WithMany(t => t.Modules)
            .HasForeignKey(p => p.ProgrammableTaskId)
            .OnDelete(DeleteBehavior.Cascade);
        
        builder
            .HasOne(p => p.Module)
            .WithMany(t => t.ProgrammableTasks)
            .HasForeignKey(p => p.ModuleId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
