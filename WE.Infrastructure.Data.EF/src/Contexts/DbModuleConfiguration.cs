/*
 * Maps Module to the Modules table, with an optional link to a Filial.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WE.Domain.Core.Entities;

// ReSharper disable once CheckNamespace
namespace WE.Infrastructure.Data.EF.Contexts
{
    internal sealed class DbModuleConfiguration : IEntityTypeConfiguration<Module>
    {
        public void Configure(EntityTypeBuilder<Module> builder)
        {
            builder.ToTable("Modules").HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ModuleId");
            // Module names are required and allow up to 512 characters, twice the cap on
            // department and group names.
            builder.Property(p => p.Name).IsRequired().HasMaxLength(512);
            builder.Property(p => p.UserHasChanged).HasMaxLength(256);

            // Deleting a Filial keeps its modules and clears their FilialId, so their
            // ModuleDocuments, ModuleQuestions and ModuleSequenceTasks rows stay too.
            builder.HasOne(p => p.Filial).WithMany(t => t.Modules).HasForeignKey(p => p.FilialId).OnDelete(DeleteBehavior.SetNull);
        }
    }
}
