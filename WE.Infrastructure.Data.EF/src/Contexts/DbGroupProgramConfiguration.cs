/*
 * Stores GroupProgram in the GroupPrograms table as a link row between one group and one program.
 * Both foreign keys cascade, so deleting either end removes the link.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;

namespace WE.Infrastructure.Data.EF.Contexts;

internal sealed class DbGroupProgramConfiguration : IEntityTypeConfiguration<GroupProgram>
{
    public void Configure(EntityTypeBuilder<GroupProgram> builder)
    {
        builder
            .ToTable("GroupPrograms")
            .HasKey(p => p.Id);

        // The key is called Id in code but the column is named GroupProgramId.
        builder.Property(p => p.Id).HasColumnName("GroupProgramId");

        builder
            .Property(p => p.UserHasChanged)
            .HasMaxLength(256);

        builder
            .HasOne(p => p.Group)
            .WithMany(t => t.Programs)
            .HasForeignKey(p => p.GroupId)
            .OnDelete(DeleteBehavior.Cascade);
        
        // Deleting a program removes only its GroupProgram rows. The groups on the other side are
        // not deleted.
        builder
            .HasOne(p => p.Program)
            .WithMany(t => t.Groups)
            .HasForeignKey(p => p.ProgramId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
