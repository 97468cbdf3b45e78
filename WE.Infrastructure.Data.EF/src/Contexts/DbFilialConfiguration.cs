/*
 * Maps Filial to the Filials table. This configuration declares no relationships of its own, but
 * the Department, Group, Module and InteractionSetting configurations each declare a link to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbFilialConfiguration : IEntityTypeConfiguration<Filial>
    {
        public void Configure(EntityTypeBuilder<Filial> builder)
        {
            builder.ToTable("Filials").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("FilialId");
            // Name is the only property marked required here; the others only get length caps.
            builder.Property(p => p.Name).IsRequired().HasMaxLength(256);
            builder.Property(p => p.City).HasMaxLength(128);
            builder.Property(p => p.IPAccessToTesting).HasMaxLength(512);
            builder.Property(p => p.GlobalId).HasMaxLength(36);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);
        }
    }
}
