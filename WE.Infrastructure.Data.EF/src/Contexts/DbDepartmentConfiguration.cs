/*
 * Maps Department to the Departments table, with an optional link to the Filial it belongs to.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbDepartmentConfiguration : IEntityTypeConfiguration<Department>
    {
        public void Configure(EntityTypeBuilder<Department> builder)
        {
            builder.ToTable("Departments").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("DepartmentId");
            // IsRequired makes Name a non-null column, so saving a department without a name
            // fails.
            builder.Property(p => p.Name).IsRequired().HasMaxLength(256);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
            builder.Property(p => p.GlobalId).HasMaxLength(36);

            // SetNull: deleting a Filial keeps its departments and clears their FilialId, which
            // needs FilialId to be nullable.
            builder.HasOne(p => p.Filial).WithMany(t => t.Departments).HasForeignKey(p => p.FilialId).OnDelete(DeleteBehavior.SetNull);
        }
    }
}
