/*
 * Maps Section to the Sections table, with a required Name, two optional capped columns and a link
 * to a Filial that is cleared, not cascaded, when the Filial is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbSectionConfiguration: IEntityTypeConfiguration<Section>
    {
        public void Configure(EntityTypeBuilder<Section> builder)
        {
            builder
                .ToTable("Sections")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("SectionId");

            // Section names are limited to 256 characters, shorter than the 2048 used for question
            // and answer names in the other configurations.
            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(256);

            builder
                .Property(p => p.AsopId)
                .HasMaxLength(16);

            builder
                .Property(p => p.UserHasChanged)
                .HasMaxLength(256);

            // Deleting the Filial nulls FilialId here, so sections stay, and this needs a FilialId
            // that accepts null.
            builder
                .HasOne(p => p.Filial)
                .WithMany(t => t.Sections)
                .HasForeignKey(p => p.FilialId)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
