/*
 * Stores Protocol in the Protocols table. It keeps post, department, filial, program and
 * testing-type names as length-limited text columns of their own, while only the filial is a real
 * foreign key. Deleting the filial clears FilialId and leaves the protocol and its stored names in
 * place.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbProtocolConfiguration : IEntityTypeConfiguration<Protocol>
{
    public void Configure(EntityTypeBuilder<Protocol> builder)
    {
        builder
            .ToTable("Protocols")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ProtocolId");

        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(256);

        // These name columns are plain strings, not foreign keys. Deleting or renaming the post,
        // department or program does not change them.
        builder
            .Property(p => p.PostName)
            .HasMaxLength(256);

        builder
            .Property(p => p.DepartmentName)
            .HasMaxLength(256);

        builder
            .Property(p => p.FilialName)
            .HasMaxLength(256);
        
        builder
            .Property(p => p.ProgramName)
            .HasMaxLength(512);
        
        builder
            .Property(p => p.TypeTestingName)
            .HasMaxLength(256);

        // Commission allows up to 2048 characters, the largest limit in this mapping.
        builder
            .Property(p => p.Commission)
            .HasMaxLength(2048);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);
        
        // LegacyFileExtension has the same 8-character limit as ProgrammableOption.FileExtension.
        builder
            .Property(p => p.LegacyFileExtension)
            .HasMaxLength(8);

        builder
            .HasOne(p => p.Filial)
            .WithMany(t => t.Protocols)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
