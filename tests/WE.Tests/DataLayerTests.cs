/*
 * Checks the repositories against the WeDatabase fixture: the seed of an empty database, text
 * search with ordering and paging, batch update and delete, clearing logs by age, and the
 * name-clash check. xUnit builds one fixture for the whole class, and each test opens its own
 * service scope on it and resolves IRepositoryManager. Rows one test adds may therefore still be
 * there in another.
 */
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The data layer (004) as the program joins it: schema and seed on an empty PostgreSQL database,
/// and the query rules the jobs rest on.
/// </summary>
public class DataLayerTests : IClassFixture<WeDatabase>
{
    private readonly WeDatabase _db;

    public DataLayerTests(WeDatabase db) => _db = db;

    [Fact]
    public async Task EmptyDatabaseGetsSchemaAndSeed()
    {
        // The scope is disposed at the end of the test, taking the scoped repositories and context
        // with it.
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();

        // The seed makes "admin" an Administrator who belongs to the Ia data area.
        Assert.Equal(Roles.Administrator, (await repos.UserRepository.GetRolesAsync("admin"))!.Roles);
        Assert.Equal(ReferenceKeys.DataArea.Ia, await repos.UserRepository.GetFilialIdAsync("admin"));
        Assert.Equal("Корневая область данных", await repos.FilialRepository.GetNameAsync(ReferenceKeys.DataArea.Root));
        // In the seed, Ia is the data area that has access to system data.
        Assert.Equal(ReferenceKeys.DataArea.Ia, (await repos.FilialRepository.GetFilialHavingAccessSystemDataAsync())!.Id);
        Assert.Equal("Информационно-управляющая система «Эксперт – Диспетчер»", await repos.SystemSettingRepository.GetSoftwareNameAsync());
        Assert.Equal(100, await repos.SystemSettingRepository.GetMaximumUploadFileSizeAsync());
        // The seed holds 39 alert templates, and the ProfileAdd default text carries the #fio
        // marker.
        Assert.Equal(39, await repos.AlertTemplateRepository.CountAsync());
        Assert.Contains("#fio", (await repos.AlertTemplateRepository.GetAsync(NotificationEvent.ProfileAdd))!.DefaultTemplate);
    }

    [Fact]
    public async Task QueriesFilterOrderAndPage()
    {
        await using var scope = _db.Scope();
        var logs = scope.ServiceProvider.GetRequiredService<IRepositoryManager>().SystemLogRepository;
        // Five rows whose message is "paging 1" to "paging 5", plus one "other" row that the
        // filter below must exclude.
        await logs.AddAsync(Enumerable.Range(1, 5).Select(i => new SystemLog("Тест", "Чтение", "INFO", $"paging {i}", "", "tester")).Append(new SystemLog("Тест", "Чтение", "INFO", "other", "", "tester")));

        // "PAGING" in capitals still counts all five rows, so the message search ignores case.
        Assert.Equal(5, await logs.CountAsync("PAGING", 3, null, null));
        // The last two arguments act as a row offset and a row count. Ordering by message
        // descending gives paging 5, 4, 3, 2, 1; skipping one row and taking two leaves 4 and 3.
        var page = await logs.GetRecordsAsync("paging", 3, null, null, "desc", "message", 1, 2);
        Assert.Equal(new[] { "paging 4", "paging 3" }, page.Select(m => m.Message));
    }

    [Fact]
    public async Task BatchUpdateAndDeleteChangeOnlyTheMatchingRows()
    {
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        // Two Listener users in the Ia area, with ids 10 and 11 and logins "first" and "second".
        await repos.UserRepository.AddAsync(new[] { "first", "second" }.Select((login, i) => new User(10 + i, login, login, null, null, Roles.Listener, ReferenceKeys.DataArea.Ia, null, false, null, "tester")));
        await repos.PostRepository.AddAsync(new[] { new Post(1, "root post", ReferenceKeys.DataArea.Root, "tester"), new Post(2, "ia post", ReferenceKeys.DataArea.Ia, "tester") });

        // The login is given padded and in capitals, so the update must trim it and ignore case to
        // reach "first".
        await repos.UserRepository.UpdateTicketByLoginAsync(" FIRST ", "key-1", new byte[] { 1, 2 });
        await repos.PostRepository.DeleteByFilialIdAsync(ReferenceKeys.DataArea.Root);

        // The ticket is found again by its key, which shows the bytes were written to the matching
        // user.
        Assert.Equal(new byte[] { 1, 2 }, await repos.UserRepository.GetTicketByKeyAsync("key-1"));
        // "second" must keep a null ticket, proving the update touched only the matching row.
        Assert.Null((await repos.UserRepository.GetUserAuthenticationDataAsync("second"))!.Ticket);
        // Deleting by the Root area removes only its post; the Ia post stays. Offset 0 and count
        // 10 read the whole short list.
        Assert.Equal(new[] { "ia post" }, (await repos.PostRepository.GetPostsAsync(null, null, 0, 10)).Select(m => m.Name));
    }

    [Fact]
    public async Task LogClearingByAgeKeepsNewerRows()
    {
        await using var scope = _db.Scope();
        var logs = scope.ServiceProvider.GetRequiredService<IRepositoryManager>().SystemLogRepository;
        // Dated 40 days back, so it falls outside the 30-day limit used below; the other row keeps
        // its default date.
        var old = new SystemLog("Тест", "Удаление", "INFO", "old", "", "tester") { DateOfChange = DateTime.Today.AddDays(-40) };
        await logs.AddAsync(new[] { old, new SystemLog("Тест", "Удаление", "INFO", "new", "", "tester") });

        await logs.ClearAsync(30);

        // Membership is checked rather than the whole list, since other tests in the class also
        // add log rows.
        var left = (await logs.GetAllAsync()).Select(m => m.Message).ToList();
        Assert.Contains("new", left);
        Assert.DoesNotContain("old", left);
    }

    [Fact]
    public async Task NameExistsUnlessItIsTheExcludedRecord()
    {
        await using var scope = _db.Scope();
        var settings = scope.ServiceProvider.GetRequiredService<IRepositoryManager>().ApiSettingRepository;
        var client = new ApiSetting("client-a", "secret", "tester");
        await settings.AddAsync(client);

        // A padded name in capitals still clashes, so the check trims and ignores case.
        Assert.True(await settings.NameExistsAsync(" CLIENT-A ", null));
        // The same name does not clash when its own record is excluded, as happens when that
        // record is edited.
        Assert.False(await settings.NameExistsAsync("client-a", client.Id));
        Assert.False(await settings.NameExistsAsync("server", null));
        // "client" is only a prefix of "client-a", so the match is on the whole name.
        Assert.False(await settings.NameExistsAsync("client", null));
    }
}
