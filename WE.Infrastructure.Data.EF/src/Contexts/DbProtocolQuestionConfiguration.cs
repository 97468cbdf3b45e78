/*
 * Maps ProtocolQuestion to the ProtocolQuestions table, with a required Name, several optional
 * size-limited text columns and a cascading link to its protocol theme.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbProtocolQuestionConfiguration : IEntityTypeConfiguration<ProtocolQuestion>
    {
        public void Configure(EntityTypeBuilder<ProtocolQuestion> builder)
        {
            builder
                .ToTable("ProtocolQuestions")
                .HasKey(p => p.Id);

            builder
                .Property(p => p.Id)
                .HasColumnName("ProtocolQuestionId");

            builder
                .Property(p => p.Name)
                .IsRequired()
                .HasMaxLength(2048);

            builder
                .Property(p => p.BookMark)
                .HasMaxLength(128);

            builder
                .Property(p => p.DocumentName)
                .HasMaxLength(1024);

            // Values longer than eight characters will not fit the column this produces.
            builder
                .Property(p => p.FileExtension)
                .HasMaxLength(8);

            // Deleting a protocol theme deletes its questions. The theme's programmable tasks and
            // sequence items use the same cascade in their own configurations, so every child
            // shown here goes with the theme.
            builder
                .HasOne(p => p.ProtocolTheme)
                .WithMany(t => t.Questions)
                .HasForeignKey(p => p.ProtocolThemeId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
