/*
 * Maps TrainingSchemaState to the TrainingSchemaStates table, caps its string columns and ties
 * each state to a training schema and a training option, each link with its own delete rule.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbTrainingSchemaStateConfiguration : IEntityTypeConfiguration<TrainingSchemaState>
{
    public void Configure(EntityTypeBuilder<TrainingSchemaState> builder)
    {
        // Ключ
        builder.ToTable("TrainingSchemaStates").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("TrainingSchemaStateId");

        // Ограничения полей
        builder.Property(t => t.Install).HasMaxLength(3);
        builder.Property(t => t.Onoff).HasMaxLength(3);
        builder.Property(t => t.Opertok).HasMaxLength(3);
        // Poster allows up to 256 characters, while Install, Onoff, Opertok and State are each
        // held to 3.
        builder.Property(t => t.Poster).HasMaxLength(256);
        builder.Property(t => t.State).HasMaxLength(3);
        builder.Property(p => p.UserHasChanged).HasMaxLength(256);

        // FK
        builder.HasOne(p => p.TrainingSchema)
            .WithMany(t => t.SchemaStates)
            .HasForeignKey(p => p.TrainingSchemaId)
            .OnDelete(DeleteBehavior.Cascade);
        // NoAction leaves dependent states untouched, so the database's foreign key refuses to
        // delete a TrainingOption that states still reference. Deleting a schema, by contrast,
        // cascades to its states.
        builder.HasOne(p => p.TrainingOption)
            .WithMany(t => t.SchemaStates)
            .HasForeignKey(p => p.TrainingOptionId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
