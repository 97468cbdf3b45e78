/*
 * Stores ProtocolTheme in the ProtocolThemes table as a child of one protocol. It has a required
 * name of up to 1024 characters and is removed when its protocol is deleted.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProtocolThemeConfiguration : IEntityTypeConfiguration<ProtocolTheme>
{
    public void Configure(EntityTypeBuilder<ProtocolTheme> builder)
    {
        builder
            .ToTable("ProtocolThemes")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProtocolThemeId");

        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(1024);
        
        // Deleting a protocol deletes its themes. Because trainings cascade from themes, their
        // trainings are deleted as well.
        builder
            .HasOne(p => p.Protocol)
            .WithMany(t => t.Themes)
            .HasForeignKey(p => p.ProtocolId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
