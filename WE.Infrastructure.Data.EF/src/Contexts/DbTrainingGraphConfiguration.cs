/*
 * Maps TrainingGraph to the TrainingGraphs table with the key column TrainingGraphId. Each row has
 * a required Name and links to a TrainingSchema and a TrainingOption. The schema owns its graphs
 * through a cascade delete, while the link to the option leaves deletes to the database with no
 * action.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Элемент схемы тренажера"
    /// </summary>
    internal sealed class DbTrainingGraphConfiguration : IEntityTypeConfiguration<TrainingGraph>
    {
        public DbTrainingGraphConfiguration()
        { }

        public void Configure(EntityTypeBuilder<TrainingGraph> builder)
        {
            builder.ToTable("TrainingGraphs");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TrainingGraphId");

            builder.Property(p => p.Name).IsRequired().HasMaxLength(256);
            builder.Property(p => p.Comment).HasMaxLength(256);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
            builder.HasOne(p => p.TrainingSchema)
                   .WithMany(t => t.Graphs)
                   .HasForeignKey(p => p.TrainingSchemaId)
                   .OnDelete(DeleteBehavior.Cascade);
            // Because this link uses NoAction, graphs that still point to an option must be
            // removed or repointed before that option is deleted. Deleting the whole
            // TrainingSchema clears them through the cascade above.
            builder.HasOne(p => p.TrainingOption)
                   .WithMany(t => t.Graphs)
                   .HasForeignKey(p => p.TrainingOptionId)
                   .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
