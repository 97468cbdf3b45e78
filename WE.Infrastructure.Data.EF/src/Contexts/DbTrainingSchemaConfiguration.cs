/*
 * Maps TrainingSchema to the TrainingSchemas table with the key column TrainingSchemaId, as a
 * child of Training that is deleted by cascade. Most of its columns get only a maximum length, and
 * Data is the one column given an explicit database type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Схема тренажера"
    /// </summary>
    internal sealed class DbTrainingSchemaConfiguration : IEntityTypeConfiguration<TrainingSchema>
    {
        public DbTrainingSchemaConfiguration()
        { }

        public void Configure(EntityTypeBuilder<TrainingSchema> builder)
        {
            builder.ToTable("TrainingSchemas");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("TrainingSchemaId");

			builder.Property(t => t.Name).HasMaxLength(256);
            // Moveground, Install, Onoff, Opertok and State each hold at most 3 characters.
            builder.Property(t => t.Moveground).HasMaxLength(3);
            builder.Property(t => t.Install).HasMaxLength(3);
            builder.Property(t => t.Onoff).HasMaxLength(3);
            builder.Property(t => t.Opertok).HasMaxLength(3);
            builder.Property(t => t.Poster).HasMaxLength(256);
            builder.Property(t => t.State).HasMaxLength(3);
            builder.Property(t => t.Voltage).HasMaxLength(24);
            builder.Property(t => t.Txt).HasMaxLength(512);
            builder.Property(t => t.Dasharray).HasMaxLength(24);
            // Data uses the provider's text column type instead of a length-limited string, so no
            // maximum length is set for it.
            builder.Property(t => t.Data).HasColumnType("text");

			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
			// Deleting a Training deletes its schemas, and the cascade in the TrainingGraph
			// mapping then deletes each schema's graphs in turn.
			builder.HasOne(p => p.Training)
                   .WithMany(t => t.Schemas)
                   .HasForeignKey(p => p.TrainingId)
                   .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
