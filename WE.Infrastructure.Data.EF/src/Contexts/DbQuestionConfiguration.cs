/*
 * Maps Question to the Questions table, with a required Name, optional capped text columns and two
 * links that follow different delete rules. A question is deleted with its document but survives
 * the loss of its Filial.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbQuestionConfiguration : IEntityTypeConfiguration<Question>
    {
        public void Configure(EntityTypeBuilder<Question> builder)
        {
            builder
                .ToTable("Questions")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("QuestionId");

            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(2048);

            // UserHasChanged is stored as text of up to 256 characters, like the column of the
            // same name in the other configurations here.
            builder
                .Property(p => p.UserHasChanged)
                    .HasMaxLength(256);

            builder
                .Property(p => p.BookMark)
                .HasMaxLength(128);

            builder
                .Property(p => p.FileExtension)
                .HasMaxLength(8);

            builder
                .HasOne(p => p.Document)
                .WithMany(t => t.Questions)
                .HasForeignKey(p => p.DocumentId)
                .OnDelete(DeleteBehavior.Cascade);

            // SetNull clears FilialId instead of deleting the question, which only works if
            // FilialId can hold null.
            builder
                .HasOne(p => p.Filial)
                .WithMany(t => t.Questions)
                .HasForeignKey(p => p.FilialId)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
