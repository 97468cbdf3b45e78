/*
 * Maps ModuleQuestion, which links a Question to a Module and also refers to a Document.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbModuleQuestionConfiguration : IEntityTypeConfiguration<ModuleQuestion>
    {
        public void Configure(EntityTypeBuilder<ModuleQuestion> builder)
        {
            builder.ToTable("ModuleQuestions").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ModuleQuestionId");
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // The Question and Module links cascade, so the row disappears when either of them is
            // deleted.
            builder.HasOne(p => p.Question).WithMany(t => t.Modules).HasForeignKey(p => p.QuestionId).OnDelete(DeleteBehavior.Cascade);
            builder.HasOne(p => p.Module).WithMany(t => t.Questions).HasForeignKey(p => p.ModuleId).OnDelete(DeleteBehavior.Cascade);
            // NoAction: the database constraint takes no action on delete. Deleting a Document
            // that rows here still reference therefore fails at the database unless those rows are
            // changed first. This applies both to a direct delete and to one reached through the
            // Section-to-Document cascade.
            builder.HasOne(p => p.Document).WithMany(t => t.ModuleQuestions).HasForeignKey(p => p.DocumentId).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
