/*
 * Maps GroupMember rows to the GroupMembers table as the link between a group and a user;
 * WeContext picks this class up through ApplyConfigurationsFromAssembly, together with the other
 * configuration classes here.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbGroupMemberConfiguration : IEntityTypeConfiguration<GroupMember>
{
    public void Configure(EntityTypeBuilder<GroupMember> builder)
    {
        // Ключ
        builder.ToTable("GroupMembers").HasKey(p => p.Id);

        // Маппинг db-колонок
        builder.Property(p => p.Id).HasColumnName("GroupMemberId");

        // FK
        builder.HasOne(p => p.Group)
            .WithMany(t => t.Members)
            .HasForeignKey(p => p.GroupId)
            .OnDelete(DeleteBehavior.Cascade);
        // Both relationships cascade, so deleting either the group or the user also removes the
        // membership row that points at it.
        builder.HasOne(p => p.User)
            .WithMany(t => t.Groups)
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Property(p => p.UserHasChanged).HasMaxLength(256);
    }
}
