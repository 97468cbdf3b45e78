/*
 * Maps DepartmentDocument, a join row that links one Department to one Document and has its own
 * key column instead of a key made of the two ids.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbDepartmentDocumentConfiguration : IEntityTypeConfiguration<DepartmentDocument>
    {
        public void Configure(EntityTypeBuilder<DepartmentDocument> builder)
        {
            builder.ToTable("DepartmentDocuments").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("DepartmentDocumentId");
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Both links cascade, so a join row goes when either its department or its document is
            // deleted. For example, deleting a Document linked to three departments removes those
            // three rows and leaves the departments.
            builder.HasOne(p => p.Department).WithMany(t => t.Documents).HasForeignKey(p => p.DepartmentId).OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.Document).WithMany(t => t.Departments).HasForeignKey(p => p.DocumentId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
