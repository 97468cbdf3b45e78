/*
 * Maps ModuleDocument, a join row between a Module and a Document that also carries a Grp text
 * column capped at 128 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbModuleDocConfiguration : IEntityTypeConfiguration<ModuleDocument>
    {
        public void Configure(EntityTypeBuilder<ModuleDocument> builder)
        {
            builder.ToTable("ModuleDocuments").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ModuleDocumentId");
            builder.Property(p => p.Grp).HasMaxLength(128);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Both links cascade, so the row is deleted when either side is deleted. For example,
            // removing a Module with five linked documents deletes five ModuleDocuments rows and
            // leaves the documents.
            builder.HasOne(p => p.Document).WithMany(t => t.Modules).HasForeignKey(p => p.DocumentId).OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.Module).WithMany(t => t.Documents).HasForeignKey(p => p.ModuleId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
