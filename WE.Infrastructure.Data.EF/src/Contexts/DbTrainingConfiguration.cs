/*
 * Maps Training to the Trainings table with the key column TrainingId. It gets a required Name of
 * up to 512 characters and a link to a Filial.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Тренажер"
    /// </summary>
    internal sealed class DbTrainingConfiguration : IEntityTypeConfiguration<Training>
    {
        public DbTrainingConfiguration()
        { }

        public void Configure(EntityTypeBuilder<Training> builder)
        {
            builder.ToTable("Trainings");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TrainingId");

            builder.Property(p => p.Name).IsRequired().HasMaxLength(512);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
            // SetNull means that deleting a Filial keeps its trainings but clears their FilialId,
            // which requires FilialId to be nullable.
            builder.HasOne(p => p.Filial)
                   .WithMany(t => t.Trainings)
                   .HasForeignKey(p => p.FilialId)
                   .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
