/*
 * Maps Answer rows to the Answers table and ties each answer to one Question, whose Answers
 * collection is the other side of the link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbAnswerConfiguration : IEntityTypeConfiguration<Answer>
    {
        public void Configure(EntityTypeBuilder<Answer> builder)
        {
            builder.ToTable("Answers").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("AnswerId");
            builder.Property(p => p.Name).HasMaxLength(2048);
            builder.Property(p => p.Conformity).HasMaxLength(2048);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Cascade: deleting a Question also deletes all its answers, for tracked entities and
            // through the foreign key constraint the model declares.
            builder.HasOne(p => p.Question).WithMany(t => t.Answers).HasForeignKey(p => p.QuestionId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
