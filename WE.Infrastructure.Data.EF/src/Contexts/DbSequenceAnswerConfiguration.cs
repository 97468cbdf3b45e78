/*
 * Maps SequenceAnswer to its table, with optional capped text and a cascading link to its sequence
 * test item.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbSequenceAnswerConfiguration : IEntityTypeConfiguration<SequenceAnswer>
    {
        public void Configure(EntityTypeBuilder<SequenceAnswer> builder)
        {
            builder
                .ToTable("SequenceAnswers")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("SequenceAnswerId");

            // Name has no IsRequired, unlike the Name of the parent test item, so its nullability
            // follows the property type.
            builder
                .Property(p => p.Name)
                .HasMaxLength(2048);

            builder
                .Property(p => p.UserHasChanged)
                .HasMaxLength(256);

            // This is the end of a chain: deleting a sequence task removes its test items through
            // DbSequenceTestItemConfiguration, and each removed item removes its answers here.
            builder
                .HasOne(p => p.SequenceTestItem)
                .WithMany(t => t.Answers)
                .HasForeignKey(p => p.SequenceTestItemId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
