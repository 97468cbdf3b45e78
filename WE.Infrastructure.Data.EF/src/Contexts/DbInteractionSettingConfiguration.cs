/*
 * Maps InteractionSetting, from the Settings entities namespace, to the InteractionSettings table.
 * Each setting row belongs to one Filial and stores endpoint, user and parameter text, each within
 * a fixed length cap.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Settings;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbInteractionSettingConfiguration : IEntityTypeConfiguration<InteractionSetting>
    {
        public void Configure(EntityTypeBuilder<InteractionSetting> builder)
        {
            builder.ToTable("InteractionSettings").HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("InteractionSettingId");

            builder.Property(p => p.Endpoint).HasMaxLength(256);
            // SynchroTime gets a cap of 8, the tightest limit in this configuration.
            builder.Property(p => p.SynchroTime).HasMaxLength(8);
            builder.Property(p => p.UserName).HasMaxLength(128);
            builder.Property(p => p.FromUser).HasMaxLength(128);
            builder.Property(p => p.Parameters).HasMaxLength(256);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // This link uses Cascade, while departments, groups and modules use SetNull. As a
            // result, deleting a Filial deletes its interaction settings instead of leaving them
            // with a cleared FilialId.
            builder.HasOne(p => p.Filial).WithMany(t => t.InteractionSettings).HasForeignKey(p => p.FilialId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
