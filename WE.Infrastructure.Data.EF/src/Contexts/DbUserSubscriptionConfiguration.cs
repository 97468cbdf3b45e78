/*
 * Maps UserSubscription to the UserSubscriptions table as a link between a user and an alert
 * template, with no column limits of its own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbUserSubscriptionConfiguration : IEntityTypeConfiguration<UserSubscription>
{
    public void Configure(EntityTypeBuilder<UserSubscription> builder)
    {
        // Ключ
        builder.ToTable("UserSubscriptions").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("UserSubscriptionId");

        // FK
        builder.HasOne(p => p.AlertTemplate)
            .WithMany(t => t.UserSubscriptions)
            .HasForeignKey(p => p.AlertTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // Both sides cascade, so deleting either the template or the user removes the
        // subscription.
        builder.HasOne(p => p.User)
            .WithMany(t => t.Subscriptions)
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
