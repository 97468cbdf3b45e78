/*
 * Maps DocumentFile rows, each holding one file's data and extension, to a parent Document.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbDocFileConfiguration : IEntityTypeConfiguration<DocumentFile>
    {
        public void Configure(EntityTypeBuilder<DocumentFile> builder)
        {
            builder.ToTable("DocumentFiles").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("DocumentFileId");
            // Both FileData and FileExtension are non-null columns; FileData has no length cap,
            // while the extension is limited to 8 characters.
            builder.Property(p => p.FileData).IsRequired();
            builder.Property(p => p.FileExtension).IsRequired().HasMaxLength(8);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Deleting a Document deletes its files with it, for tracked entities and at the
            // database.
            builder.HasOne(p => p.Document).WithMany(t => t.Files).HasForeignKey(p => p.DocumentId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
