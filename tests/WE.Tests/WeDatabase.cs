using Microsoft.AspNetCore.Builder;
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
public class WeDatabase : IDisposable
{
    public string ConnectionString { get; } =
        $"Host=127.0.0.1;Port=5432;Username=we;Password=we;Database=we_test_{Guid.NewGuid():N}";

    public WebApplicationFactory<Program> Factory { get; }

    public WeDatabase() : this(null)
    {
    }

    /// <param name="edition">The edition the program runs as (AssemblyConfigDto:Edition), or its own.</param>
    protected WeDatabase(string? edition)
    {
        Factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b =>
            {
                b.UseSetting("ConnectionStrings:WeContext", ConnectionString);
                if (edition != null) b.UseSetting("AssemblyConfigDto:Edition", edition);
                b.ConfigureServices(s => s.AddSingleton<IStartupFilter, LoopbackClient>());
            });
        _ = Factory.Services;
    }

    /// <summary>
    /// A client of the site signed in, through the sign-in stand-in, as the given Windows login.
    /// </summary>
    public HttpClient Client(string login)
    {
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Add(WindowsAuthentication.WindowsLoginHandler.Header, login);
        return client;
    }

    public AsyncServiceScope Scope() => Factory.Services.CreateAsyncScope();

    public void Dispose()
    {
        using (var scope = Factory.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<WeContext>().Database.EnsureDeleted();
        Factory.Dispose();
    }
}

/// <summary>
/// The test server gives no remote address; requests come from this machine, as a browser on it.
/// </summary>
internal sealed class LoopbackClient : IStartupFilter
{
    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
    {
        app.Use((context, nextMiddleware) =>
        {
            context.Connection.RemoteIpAddress ??= System.Net.IPAddress.Loopback;
            return nextMiddleware();
        });
        next(app);
    };
}

public static class HttpJson
{
    /// <summary>
    /// The JSON body of a successful response.
    /// </summary>
    public static async Task<System.Text.Json.JsonElement> Json(this Task<HttpResponseMessage> request)
    {
        var response = await request;
        response.EnsureSuccessStatusCode();
        return System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }
}
