/*
 * Sets up the site's host. It registers MVC, API versioning, the WindowsLoginHandler scheme, the
 * report, licence, corporate-reference and protocol-store services, the PostgreSQL context with
 * its repositories, and three hosted background jobs. It then builds the app, creates the schema
 * if it is missing, and maps the default route. The empty public partial Program lets tests start
 * this same host through WebApplicationFactory<Program>.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Infrastructure.Data.EF.Repositories.Manager;
using WE.Services.Contracts;
using WindowsAuthentication;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddApiVersioning();
builder.Services.AddAuthentication(WindowsLoginHandler.Scheme)
    .AddScheme<AuthenticationSchemeOptions, WindowsLoginHandler>(WindowsLoginHandler.Scheme, null);
// Binds AssemblyConfigDto to the configuration section of the same name.
builder.Services.Configure<AssemblyConfigDto>(builder.Configuration.GetSection(nameof(AssemblyConfigDto)));
builder.Services.AddSingleton<WE.Services.Interfaces.Reports.IReportGenerator, WE.Infrastructure.Reports.ReportGenerator>();
builder.Services.AddSingleton<WE.Services.Interfaces.License.ILicenseService, License.LicenseService>();
builder.Services.AddScoped<WE.Services.ICorporateReferenceInteraction.ICorporateReferenceInteractionService, WE.Interaction.CorporateReference.CorporateReferenceInteractionService>();
builder.Services.AddScoped<WE.Services.IProtocolStorageInteraction.IProtocolStorageInteractionService, CALDELIO.Interaction.ProtocolStorage.ProtocolStorageInteractionService>();
// The code writes DateTime.UtcNow and plain dates alike; they are stored as timestamp without time zone.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
// The legacy-timestamp switch above has to be set before Npgsql is first used, which here is no
// earlier than EnsureCreated below.
builder.Services.AddDbContext<WeContext>(o => o.UseNpgsql(builder.Configuration.GetConnectionString("WeContext")));
builder.Services.AddScoped<IRepositoryManager, RepositoryManager>();
builder.Services.AddScoped<WE.Services.Interfaces.Api.IApiService, WE.Services.ApiService>();
builder.Services.AddScoped<WE.Services.Interfaces.Business.Manager.IServiceManager, WE.Services.Manager.ServiceManager>();
builder.Services.AddHostedService<WE.Site.Backgrounds.ClearBackgroundService>();
builder.Services.AddHostedService<WE.Site.Backgrounds.PingBackgroundService>();
builder.Services.AddHostedService<WE.Site.Backgrounds.AlertBackgroundService>();

var app = builder.Build();

// WeContext is scoped, so a scope is needed to resolve it. EnsureCreated builds the tables only
// when the database has none and does not alter an existing schema.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<WeContext>().Database.EnsureCreated();

app.UseStaticFiles();
app.UseRouting();
// Authentication runs after routing and before authorization, so [Authorize] sees the login the
// handler set.
app.UseAuthentication();
app.UseAuthorization();
// A request to "/" falls back to the Index action of HomeController.
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program
{
}
