/*
 * Maps the TestingRegulation entity to the TestingRegulations table, with a required name, length
 * caps on its text columns and a link to a filial.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbTypeTestingConfiguration : IEntityTypeConfiguration<TestingRegulation>
{
    public void Configure(EntityTypeBuilder<TestingRegulation> builder)
    {
        // Ключ
        builder.ToTable("TestingRegulations").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("TestingRegulationId");

        // Ограничения полей
        builder.Property(p => p.Name).IsRequired().HasMaxLength(256);
        // Commission gets a 2048-character cap. Name above is also NOT NULL, so saving a
        // regulation without a name fails at the database.
        builder.Property(p => p.Commission).HasMaxLength(2048);
        builder.Property(p => p.UserHasChanged).HasMaxLength(256);

        // FK
        builder.HasOne(p => p.Filial)
            .WithMany(t => t.TestingRegulations)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
