using WE.Services.Contracts;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.Configure<AssemblyConfigDto>(builder.Configuration.GetSection(nameof(AssemblyConfigDto)));
builder.Services.AddScoped<WE.Services.ICorporateReferenceInteraction.ICorporateReferenceInteractionService, WE.Interaction.CorporateReference.CorporateReferenceInteractionService>();
builder.Services.AddScoped<WE.Services.IProtocolStorageInteraction.IProtocolStorageInteractionService, CALDELIO.Interaction.ProtocolStorage.ProtocolStorageInteractionService>();

var app = builder.Build();

app.UseStaticFiles();
app.UseRouting();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program
{
}
