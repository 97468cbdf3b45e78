/*
 * Maps the InteractionLog entity to the InteractionLogs table, with Id stored in the column
 * InteractionLogId. Only lengths are set for the text columns and none is marked required, so
 * their nullability follows the entity's property types by convention.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Logging;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Журнал взаимодействия"
    /// </summary>
    internal sealed class DbInteractionLogConfiguration : IEntityTypeConfiguration<InteractionLog>
    {
        public DbInteractionLogConfiguration()
        { }

        public void Configure(EntityTypeBuilder<InteractionLog> builder)
        {
            builder.ToTable("InteractionLogs");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("InteractionLogId");

            builder.Property(p => p.InputParams).HasMaxLength(1024);
            builder.Property(p => p.ExternalSystem).HasMaxLength(128);
            // InteractionResult allows at most 16 characters, the tightest limit in this mapping.
            builder.Property(p => p.InteractionResult).HasMaxLength(16);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        }
    }
}
