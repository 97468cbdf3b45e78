/*
 * Stores ProtocolTraining in the ProtocolTrainings table as a child of one protocol theme. Each
 * row carries a required name of up to 2048 characters.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProtocolTrainingConfiguration : IEntityTypeConfiguration<ProtocolTraining>
{
    public void Configure(EntityTypeBuilder<ProtocolTraining> builder)
    {
        builder
            .ToTable("ProtocolTrainings")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProtocolTrainingId");

        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(2048);
        
        // Cascade removes trainings along with their theme, and so along with the theme's protocol
        // too.
        builder
            .HasOne(p => p.ProtocolTheme)
            .WithMany(t => t.Trainings)
            .HasForeignKey(p => p.ProtocolThemeId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
