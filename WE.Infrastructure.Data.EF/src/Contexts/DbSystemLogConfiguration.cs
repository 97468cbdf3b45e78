/*
 * Maps SystemLog to the SystemLogs table, keyed on the column SystemLogId. Only maximum lengths
 * are set for its text columns, so none of them is required by this mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Logging;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Журнал системных сообщений"
    /// </summary>
    internal sealed class DbSystemLogConfiguration : IEntityTypeConfiguration<SystemLog>
    {
        public DbSystemLogConfiguration()
        { }

        public void Configure(EntityTypeBuilder<SystemLog> builder)
        {
            builder.ToTable("SystemLogs");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("SystemLogId");

            builder.Property(p => p.SubSystem).HasMaxLength(128);
            builder.Property(p => p.Operation).HasMaxLength(32);
            // DebugLevel allows at most 8 characters and Operation at most 32, so values longer
            // than that do not fit their columns.
            builder.Property(p => p.DebugLevel).HasMaxLength(8);
            builder.Property(p => p.Message).HasMaxLength(512);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        }
    }
}
