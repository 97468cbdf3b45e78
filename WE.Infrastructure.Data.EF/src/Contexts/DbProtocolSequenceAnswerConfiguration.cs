/*
 * Maps ProtocolSequenceAnswer to its table, with optional capped text columns and a cascading link
 * to the protocol sequence item it belongs to.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbProtocolSequenceAnswerConfiguration : IEntityTypeConfiguration<ProtocolSequenceAnswer>
    {
        public void Configure(EntityTypeBuilder<ProtocolSequenceAnswer> builder)
        {
            builder
                .ToTable("ProtocolSequenceAnswers")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("ProtocolSequenceAnswerId");

            builder
                .Property(p => p.Name)
                .HasMaxLength(2048);

            builder
                .Property(p => p.Message)
                .HasMaxLength(256);

            // This completes a chain of cascades. Deleting a protocol theme removes its sequence
            // items through DbProtocolSequenceItemConfiguration, and each removed item removes its
            // sequence answers here.
            builder
                .HasOne(p => p.ProtocolSequenceItem)
                .WithMany(t => t.SequenceAnswers)
                .HasForeignKey(p => p.ProtocolSequenceItemId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
