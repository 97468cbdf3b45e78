/*
 * Maps GradeStatistic rows to the GradeStatistics table and links each row to a user and to a
 * module, both with cascading delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbGradeStatisticConfiguration : IEntityTypeConfiguration<GradeStatistic>
    {
        public void Configure(EntityTypeBuilder<GradeStatistic> builder)
        {
            builder
                .ToTable("GradeStatistics")
                .HasKey(p => p.Id);

            // The entity keeps the property name Id, while the database column is
            // GradeStatisticId.
            builder
                .Property(p => p.Id)
                .HasColumnName("GradeStatisticId");

            // Removing either parent, the user here or the module below, also removes the row, so
            // a statistic cannot point at a deleted parent.
            builder
                .HasOne(p => p.User)
                .WithMany(t => t.GradeStatistics)
                .HasForeignKey(p => p.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            builder
                .HasOne(p => p.Module)
                .WithMany(t => t.GradeStatistics)
                .HasForeignKey(p => p.ModuleId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
