/*
 * Maps Document to the Documents table; each document belongs to a Section, and the file,
 * department and module configurations in this folder point to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbDocConfiguration : IEntityTypeConfiguration<Document>
    {
        public void Configure(EntityTypeBuilder<Document> builder)
        {
            builder.ToTable("Documents").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("DocumentId");
            // Name is required and capped at 1024 characters, four times the cap on department
            // names.
            builder.Property(p => p.Name).IsRequired().HasMaxLength(1024);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
            builder.Property(p => p.ApprovedBy).HasMaxLength(256);
            builder.Property(p => p.Note).HasMaxLength(1024);

            // Cascade chain: deleting a Section deletes its documents, and that in turn removes
            // their DocumentFiles, DepartmentDocuments and ModuleDocuments rows.
            builder.HasOne(p => p.Section).WithMany(t => t.Documents).HasForeignKey(p => p.SectionId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
