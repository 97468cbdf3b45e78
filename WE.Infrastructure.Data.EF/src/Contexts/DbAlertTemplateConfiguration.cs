/*
 * Maps the AlertTemplate entity to the AlertTemplates table, storing its key in a column named
 * AlertTemplateId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbAlertTemplateConfiguration : IEntityTypeConfiguration<AlertTemplate>
    {
        public void Configure(EntityTypeBuilder<AlertTemplate> builder)
        {
            builder.ToTable("AlertTemplates").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("AlertTemplateId");
            // The default text is capped at 512 characters and the user text at 2048, so a user
            // template can be four times longer than the default one.
            builder.Property(p => p.DefaultTemplate).HasMaxLength(512);
            builder.Property(p => p.UserTemplate).HasMaxLength(2048);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        }
    }
}
