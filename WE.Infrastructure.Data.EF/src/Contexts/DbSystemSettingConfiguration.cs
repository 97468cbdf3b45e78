/*
 * Maps SystemSetting to the SystemSettings table with the key column SystemSettingId, and limits
 * its text columns to 256 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities.Settings;

namespace WE.Infrastructure.Data.EF.Contexts
{
    /// <summary>
    /// Конфигурация базы данных "Системные параметры"
    /// </summary>
    internal sealed class DbSystemSettingConfiguration : IEntityTypeConfiguration<SystemSetting>
    {
        public DbSystemSettingConfiguration()
        { }

        public void Configure(EntityTypeBuilder<SystemSetting> builder)
        {
            builder.ToTable("SystemSettings");
            builder.HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("SystemSettingId");

			// Unlike the Name in the ApiSetting mapping, this Name has no IsRequired call, so its
			// nullability follows the entity's property type.
			builder.Property(p => p.Name).HasMaxLength(256);
			builder.Property(p => p.UserHasChanged).HasMaxLength(256);
		}
    }
}
