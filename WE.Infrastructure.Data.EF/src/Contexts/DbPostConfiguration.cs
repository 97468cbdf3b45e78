/*
 * Stores Post in the Posts table with a required, length-limited name and an optional link to a
 * filial. Deleting the filial keeps the post and clears its link.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbPostConfiguration : IEntityTypeConfiguration<Post>
{
    public void Configure(EntityTypeBuilder<Post> builder)
    {
        builder
            .ToTable("Posts")
            .HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("PostId");

        // IsRequired makes Name a NOT NULL column.
        builder
            .Property(p => p.Name).IsRequired()
            .HasMaxLength(256);

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        builder
            .Property(p => p.GlobalId)
            .HasMaxLength(36);

        // SetNull means deleting a filial keeps its posts and sets their FilialId to null.
        builder
            .HasOne(p => p.Filial)
            .WithMany(t => t.Posts)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
