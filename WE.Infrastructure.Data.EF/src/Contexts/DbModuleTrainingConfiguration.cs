/*
 * Stores ModuleTraining in the ModuleTrainings table as a link row between a module and a
 * training. It follows the same pattern as the module-task link: a renamed key column,
 * length-limited Grp and UserHasChanged columns, and cascading deletes from both parents.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbModuleTrainingConfiguration : IEntityTypeConfiguration<ModuleTraining>
{
    public void Configure(EntityTypeBuilder<ModuleTraining> builder)
    {
        builder
            .ToTable("ModuleTrainings")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ModuleTrainingId");

        builder
            .Property(p => p.Grp)
            .HasMaxLength(128);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        // Removing a training removes its module links but not the modules themselves.
        builder
            .HasOne(p => p.Training)
            .WithMany(t => t.Modules)
            .HasForeignKey(p => p.TrainingId)
            .OnDelete(DeleteBehavior.Cascade);
        
        builder
            .HasOne(p => p.Module)
            .WithMany(t => t.Trainings)
            .HasForeignKey(p => p.ModuleId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
