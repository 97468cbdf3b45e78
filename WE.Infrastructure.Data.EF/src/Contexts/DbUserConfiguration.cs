/*
 * Maps User to the Users table, renames two columns, limits string lengths and attaches each user
 * to a department, a post and a filial.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbUserConfiguration : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        // Ключ
        builder.ToTable("Users").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("UserId");
        // Name is stored in a column called Fio, which is NOT NULL and holds at most 256
        // characters.
        builder.Property(p => p.Name).HasColumnName("Fio").IsRequired().HasMaxLength(256);

        // Ограничения полей
        builder.Property(p => p.Login).IsRequired().HasMaxLength(64);
        builder.Property(p => p.Email).HasMaxLength(128);
        builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        builder.Property(p => p.GlobalId).HasMaxLength(36);

        // FK
        builder.HasOne(p => p.Department)
            .WithMany(t => t.Users)
            .HasForeignKey(p => p.DepartmentId)
            .OnDelete(DeleteBehavior.SetNull);
        // All three links use SetNull, so deleting a department, post or filial keeps its users
        // and clears the key. Deleting a user cascades to its memberships, alerts and
        // subscriptions through their own configurations.
        builder.HasOne(p => p.Post)
            .WithMany(t => t.Users)
            .HasForeignKey(p => p.PostId)
            .OnDelete(DeleteBehavior.SetNull);
        builder.HasOne(p => p.Filial)
            .WithMany(t => t.Users)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
