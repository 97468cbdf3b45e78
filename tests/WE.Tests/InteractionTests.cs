/*
 * Runs the corporate-reference and protocol-store services as the site's own container resolves
 * them, through WebApplicationFactory<Program>. They are tested against a sample export file and a
 * live RspServer on a free local port. The export tests read Data/cszup.xml both directly through
 * CSZUPService and through ICorporateReferenceInteractionService. The protocol test sends one
 * protocol, reads back the JSON the store kept, and then checks how a stopped store fails.
 */
using System.ServiceModel;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using RspServer;
using RzpLibrary.Enums;
using RzpLibrary.Services;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The corporate reference export (001, 006) and the RSP protocol store (007), as the program registers them.
/// </summary>
public class InteractionTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// The sample export lies beside the test binaries, under Data.
    /// </summary>
    private static readonly string Export = Path.Combine(AppContext.BaseDirectory, "Data", "cszup.xml");

    /// <summary>
    /// Each call opens a new scope of the site's container, so scoped services resolve exactly as
    /// Program registers them.
    /// </summary>
    private T Get<T>() where T : notnull => factory.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    [Fact]
    public async Task ExportFileLoadsWithNameSplitAndDismissal()
    {
        // The loader is created directly rather than resolved from the container.
        var loaded = await new CSZUPService().LoadCSZUPFile(Export);
        Assert.Equal(CSZUPEnums.Result.ok, loaded.Result);
        var users = loaded.Entity!.Body!.UserList!;
        // A two-word surname stays whole in FName, so the split keeps everything before the first
        // name and patronymic as the surname.
        Assert.Equal(("Петрова Иванова", "Анна", "Сергеевна", "000123", false),
            (users[0].FName, users[0].IName, users[0].OName, users[0].TableNumber, users[0].Deleted));
        Assert.True(users[1].Deleted);
        // The file holds five divisions, but only two filials and two departments come out of the
        // service below.
        Assert.Equal(5, loaded.Entity.Body.DivisionsList!.Count);
    }

    [Fact]
    public async Task CorporateReferenceServiceTurnsTheExportIntoReferenceData()
    {
        var service = Get<ICorporateReferenceInteractionService>();
        // For this service, Endpoint is the path of the export file.
        var all = await service.GetAllAsync(new CsZupConfigDto { Endpoint = Export });

        Assert.Equal(new[] { ("org-0001", "АО Энергосеть"), ("fil-0002", "Северный филиал") },
            (await service.GetFilialsAsync(new CsZupConfigDto { Endpoint = Export })).Select(x => (x.Id, x.Name)));
        // The closed department is left out; the dismissed user is kept.
        Assert.Equal(new[] { ("dep-0003", "Отдел релейной защиты", "fil-0002"), ("dep-0005", "Служба подстанций", "fil-0002") },
            all.Departments.Select(x => (x.Id, x.Name, x.FilialId)));
        Assert.Equal(new[] { "Инженер", "Диспетчер", "Электромонтёр" }, all.Posts.Select(x => x.Name));
        // Сидоров keeps dep-0004, which is not among the departments returned above, so users are
        // not dropped along with their department.
        Assert.Equal(new[] { ("Петрова Иванова", "Анна", "Сергеевна", "post-0002", "dep-0003", "fil-0002"), ("Сидоров", "Олег", "Петрович", "post-0001", "dep-0004", "fil-0002"),
                ("Кузнецов", "Илья", "Андреевич", "post-0003", "dep-0005", "fil-0002") },
            all.Users.Select(x => (x.Surname, x.Firstname, x.Middlename, x.PostId, x.DepartmentId, x.FilialId)));

        // No assertion is needed; the test fails if this call throws.
        await service.TestConnectionAsync(new CsZupConfigDto { Endpoint = Export });
        // A missing file comes back as the XML reader's error, rethrown as it is.
        var missing = await Assert.ThrowsAsync<InvalidOperationException>(() => service.TestConnectionAsync(new CsZupConfigDto { Endpoint = Export + ".missing" }));
        Assert.IsType<FileNotFoundException>(missing.InnerException);
    }

    /// <summary>
    /// The test's own IProtocol, carrying the values that should reach the store.
    /// </summary>
    private sealed record Protocol(Guid Id, string Fio, string CourseName, DateTime ControlDate, DateTime? SpecStudyControlDate,
        int ControlDuration, int RspControlType, double? Mark, int EvaluationSystem, string FilialName, byte[] FileData) : IProtocol;

    [Fact]
    public async Task ProtocolReachesTheRspStoreWithItsFieldsAndFile()
    {
        var store = Directory.CreateTempSubdirectory("rsp").FullName;
        // Port 0 lets the system choose a free port, and "--Store" points the server's store
        // folder at the temporary directory.
        var rsp = RspServerApp.Build(["--urls", "http://127.0.0.1:0", "--Store", store]);
        await rsp.StartAsync();
        var service = Get<IProtocolStorageInteractionService>();
        // Urls is read after StartAsync, when it holds the port actually bound.
        var connection = new RspConfigDto { Endpoint = rsp.Urls.First() + "/rsp.asmx", UserName = "we" };
        var protocol = new Protocol(Guid.NewGuid(), "Иванов Иван Иванович", "Охрана труда", new DateTime(2024, 3, 1, 9, 0, 0, DateTimeKind.Utc),
            new DateTime(2024, 3, 5), 40, 3, 4, 0, "Северный филиал", [1, 2, 3, 250]);

        await service.TestProtocolStorageConnectionAsync(connection);
        await service.SendProtocolAsync(protocol, connection);

        var kept = JsonDocument.Parse(File.ReadAllText(Path.Combine(store, $"{protocol.Id}.json"))).RootElement;
        // Fio becomes FIO, CourseName becomes ProgramName, FilialName becomes DCName, Mark 4
        // becomes 4.0, and the configured UserName "we" arrives in the SOAP authentication header.
        Assert.Equal(("Иванов Иван Иванович", "Охрана труда", "AttestStudy", 4.0, "Северный филиал", 40, "we"),
            (kept.GetProperty("FIO").GetString(), kept.GetProperty("ProgramName").GetString(), kept.GetProperty("ProtocolType").GetString(),
             kept.GetProperty("Mark").GetDouble(), kept.GetProperty("DCName").GetString(), kept.GetProperty("ThemeLength").GetInt32(),
             kept.GetProperty("SoapAuthTransportSystemServices").GetProperty("UserName").GetString()));
        // DateTest travels as text: the UTC control time is converted to local time and formatted
        // with the current culture, which matches here because client and test share one process.
        Assert.Equal(protocol.ControlDate.ToLocalTime().ToString(), kept.GetProperty("DateTest").GetString());
        // System.Text.Json stored the byte array as base64, so it is decoded before comparing.
        Assert.Equal(protocol.FileData, kept.GetProperty("FileBytes").GetBytesFromBase64());

        await rsp.DisposeAsync();
        Directory.Delete(store, true);
        // With the store stopped, the same access test fails as a CommunicationException whose
        // inner exception is the HTTP client's HttpRequestException.
        Assert.IsType<System.Net.Http.HttpRequestException>((await Assert.ThrowsAsync<CommunicationException>(() => service.TestProtocolStorageConnectionAsync(connection))).InnerException);
    }
}
