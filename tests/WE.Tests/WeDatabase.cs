using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Tests;

/// <summary>
/// A fresh, uniquely named PostgreSQL database (127.0.0.1, role we/we) with the program started on
/// it: its WeContext.EnsureCreated, configured by Program.cs, makes the database, schema and seed.
/// The database is dropped when disposed.
/// </summary>
public sealed class WeDatabase : IDisposable
{
    public string ConnectionString { get; } =
        $"Host=127.0.0.1;Port=5432;Username=we;Password=we;Database=we_test_{Guid.NewGuid():N}";

    public WebApplicationFactory<Program> Factory { get; }

    public WeDatabase()
    {
        Factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:WeContext", ConnectionString));
        _ = Factory.Services;
    }

    public AsyncServiceScope Scope() => Factory.Services.CreateAsyncScope();

    public void Dispose()
    {
        using (var scope = Factory.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<WeContext>().Database.EnsureDeleted();
        Factory.Dispose();
    }
}
