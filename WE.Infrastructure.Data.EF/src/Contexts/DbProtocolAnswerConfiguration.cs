/*
 * Maps ProtocolAnswer to the ProtocolAnswers table and caps its two text columns at 2048
 * characters. Each answer is tied to its protocol question and is deleted with it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbProtocolAnswerConfiguration : IEntityTypeConfiguration<ProtocolAnswer>
    {
        public void Configure(EntityTypeBuilder<ProtocolAnswer> builder)
        {
            builder
                .ToTable("ProtocolAnswers")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("ProtocolAnswerId");

            // Without IsRequired, Name and Conformity keep the nullability that the entity's
            // property types give them by convention.
            builder
                .Property(p => p.Name)
                .HasMaxLength(2048);

            builder
                .Property(p => p.Conformity)
                .HasMaxLength(2048);

            builder
                .HasOne(p => p.ProtocolQuestion)
                .WithMany(t => t.Answers)
                .HasForeignKey(p => p.ProtocolQuestionId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
