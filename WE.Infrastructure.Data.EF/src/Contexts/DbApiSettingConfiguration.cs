/*
 * Maps the ApiSetting entity to the ApiSetting table for Entity Framework Core. Rows are keyed on
 * Id, which is stored in the column ApiSettingId, and each string column gets a bounded length.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Settings;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "API"
    /// </summary>
    internal sealed class DbApiSettingConfiguration : IEntityTypeConfiguration<ApiSetting>
    {
        public DbApiSettingConfiguration()
        { }

        public void Configure(EntityTypeBuilder<ApiSetting> builder)
        {
            builder.ToTable("ApiSetting");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("ApiSettingId");

			builder.Property(p => p.Name).IsRequired().HasMaxLength(128);
            // Required makes the SecretKey column NOT NULL, and 36 is its maximum length in
            // characters.
            builder.Property(p => p.SecretKey).IsRequired().HasMaxLength(36);
			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
		}
    }
}
