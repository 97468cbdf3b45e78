using Microsoft.AspNetCore.Authentication;
using WE.Services.Contracts;
using WindowsAuthentication;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddAuthentication(WindowsLoginHandler.Scheme)
    .AddScheme<AuthenticationSchemeOptions, WindowsLoginHandler>(WindowsLoginHandler.Scheme, null);
builder.Services.Configure<AssemblyConfigDto>(builder.Configuration.GetSection(nameof(AssemblyConfigDto)));
builder.Services.AddSingleton<WE.Services.Interfaces.Reports.IReportGenerator, WE.Infrastructure.Reports.ReportGenerator>();
builder.Services.AddScoped<WE.Services.ICorporateReferenceInteraction.ICorporateReferenceInteractionService, WE.Interaction.CorporateReference.CorporateReferenceInteractionService>();
builder.Services.AddScoped<WE.Services.IProtocolStorageInteraction.IProtocolStorageInteractionService, CALDELIO.Interaction.ProtocolStorage.ProtocolStorageInteractionService>();

var app = builder.Build();

app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program
{
}
