/*
 * Maps Group to the Groups table, with an optional link to a Filial.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbGroupConfiguration : IEntityTypeConfiguration<Group>
    {
        public void Configure(EntityTypeBuilder<Group> builder)
        {
            builder.ToTable("Groups").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("GroupId");
            builder.Property(p => p.Name).IsRequired().HasMaxLength(256);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // SetNull: deleting a Filial leaves its groups in place with FilialId cleared, unlike
            // interaction settings, which are deleted along with the filial.
            builder.HasOne(p => p.Filial).WithMany(t => t.Groups).HasForeignKey(p => p.FilialId).OnDelete(DeleteBehavior.SetNull);
        }
    }
}
