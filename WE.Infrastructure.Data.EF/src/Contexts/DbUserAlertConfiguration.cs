/*
 * Maps UserAlert to the UserAlerts table, caps the message length and links each alert to a user
 * and to a filial.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbUserAlertConfiguration : IEntityTypeConfiguration<UserAlert>
{
    public void Configure(EntityTypeBuilder<UserAlert> builder)
    {
        // Ключ
        builder.ToTable("UserAlerts").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("UserAlertId");

        // Ограничения полей
        builder.Property(p => p.Message).HasMaxLength(4096);
        builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        
        // FK
        builder.HasOne(p => p.User)
            .WithMany(t => t.Alerts)
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
        // The user link above deletes a user's alerts along with the user. Removing a filial
        // instead keeps its alerts and clears their FilialId.
        builder.HasOne(p => p.Filial)
            .WithMany(t => t.UserAlerts)
            .HasForeignKey(p => p.FilialId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
