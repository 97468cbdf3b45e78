/*
 * Maps TrainingOption to the TrainingOptions table with the key column TrainingOptionId, and makes
 * each option a child of a Training.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Вариант тренажера"
    /// </summary>
    internal sealed class DbTrainingOptionConfiguration : IEntityTypeConfiguration<TrainingOption>
    {
        public DbTrainingOptionConfiguration()
        { }

        public void Configure(EntityTypeBuilder<TrainingOption> builder)
        {
            builder.ToTable("TrainingOptions");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TrainingOptionId");

            // FileExtension is capped at 8 characters.
            builder.Property(p => p.FileExtension).HasMaxLength(8);
			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
			// Deleting a Training removes its options. Graphs that reference those options are not
			// cascaded, because the TrainingGraph mapping sets that link to NoAction.
			builder.HasOne(p => p.Training)
                   .WithMany(t => t.Options)
                   .HasForeignKey(p => p.TrainingId)
                   .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
