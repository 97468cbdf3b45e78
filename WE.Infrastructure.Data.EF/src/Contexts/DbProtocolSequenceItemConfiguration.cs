/*
 * Maps ProtocolSequenceItem to its table, with a required Name of up to 2048 characters and a
 * cascading link to its protocol theme.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbProtocolSequenceItemConfiguration : IEntityTypeConfiguration<ProtocolSequenceItem>
    {
        public void Configure(EntityTypeBuilder<ProtocolSequenceItem> builder)
        {
            builder
                .ToTable("ProtocolSequenceItems")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("ProtocolSequenceItemId");

            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(2048);

            // An item removed through this cascade also triggers the cascade in
            // DbProtocolSequenceAnswerConfiguration, so its sequence answers go with it.
            builder
                .HasOne(p => p.ProtocolTheme)
                .WithMany(t => t.SequenceItems)
                .HasForeignKey(p => p.ProtocolThemeId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
