/*
 * Maps SessionLog to the SessionLogs table with the key column SessionLogId, and makes Login and
 * Ip both NOT NULL.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Logging;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Журнал сеансов"
    /// </summary>
    internal sealed class DbSessionLogConfiguration : IEntityTypeConfiguration<SessionLog>
    {
        public DbSessionLogConfiguration()
        { }

        public void Configure(EntityTypeBuilder<SessionLog> builder)
        {
            builder.ToTable("SessionLogs");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("SessionLogId");

            builder.Property(p => p.Login).IsRequired().HasMaxLength(64);
            // At 48 characters the column can hold the longest textual IPv6 form, which is 45
            // characters, as well as any IPv4 address.
            builder.Property(p => p.Ip).IsRequired().HasMaxLength(48);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        }
    }
}
