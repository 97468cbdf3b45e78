/*
 * Drives the real administration, settings, session-log, API, program and alert services against
 * the WeDatabase fixture. Every service comes from a scope opened on that fixture. xUnit shares
 * one fixture instance across all tests of the class, so each test gives its branch a distinct
 * name, and BranchWithUser later finds that branch by name. Some tests write an authentication
 * ticket in one scope and then make the call through services from a second scope. The mail test
 * also needs an SMTP server on the local host that drops messages into a directory it can read.
 */
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.ValueObjects;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Services;
using WE.Services.Contracts;
using WE.Services.Contracts.Settings;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.Interfaces.License;
using WE.Services.Interfaces.Reports;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.Logging;
using WE.Services.Settings;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The rules the administration, settings, log, program, API and alert services enforce, on the
/// program's own registrations and a fresh database.
/// </summary>
public class AdminServiceTests : IClassFixture<WeDatabase>
{
    /// <summary>
    /// The fixture is shared by every test in this class, so data from one test stays visible to
    /// the others.
    /// </summary>
    private readonly WeDatabase _db;

    public AdminServiceTests(WeDatabase db) => _db = db;

    /// <summary>
    /// Built by hand from the scope's registered repositories, report generator, licence service
    /// and reference service, so the test runs the program's own wiring rather than fakes.
    /// </summary>
    private static AdminService Admin(IServiceProvider sp) => new(sp.GetRequiredService<IRepositoryManager>(), sp.GetRequiredService<IReportGenerator>(),
        sp.GetRequiredService<ILicenseService>(), sp.GetRequiredService<ICorporateReferenceInteractionService>());

    /// <summary>
    /// Same as Admin, but with the protocol storage service added, which the settings service
    /// needs.
    /// </summary>
    private static SettingService Settings(IServiceProvider sp) => new(sp.GetRequiredService<IRepositoryManager>(), sp.GetRequiredService<IReportGenerator>(),
        sp.GetRequiredService<ILicenseService>(), sp.GetRequiredService<IProtocolStorageInteractionService>(), sp.GetRequiredService<ICorporateReferenceInteractionService>());

    /// <summary>A new branch under the executive office, with one user of it (password "pw").</summary>
    private static async Task<(Guid filial, UserProfileSecurityDto user)> BranchWithUser(AdminService admin, IRepositoryManager repos, string name, string ips = null)
    {
        // FilialId here is the parent area, so the new branch sits under the executive office, and
        // the acting login is the built-in admin.
        await admin.AddFilialAsync(new FilialDto { Name = name, FilialId = ReferenceKeys.DataArea.Ia, IPAccessToTesting = ips }, "admin");
        // The branch's id is looked up by its name, which only works because each test passes a
        // name no other test uses.
        var filial = await repos.FilialRepository.GetIdAsync(name);
        // The plain password "pw" is what the licence test later logs in with.
        var user = new UserProfileSecurityDto { Id = Guid.NewGuid(), Name = name + " user", Login = name + "-user", Password = "pw", FilialId = filial, Email = $"{name}@example.org" };
        await admin.AddUserAsync(user, "admin");
        return (filial, user);
    }

    [Fact]
    public async Task FilialDataRightsFollowTheUsersBranchAndNeverTheRoot()
    {
        await using var scope = _db.Scope();
        var admin = Admin(scope.ServiceProvider);
        var (filial, user) = await BranchWithUser(admin, scope.ServiceProvider.GetRequiredService<IRepositoryManager>(), "north");

        // A branch user may edit only its own branch and not the parent area, while admin may edit
        // the new branch but not the root area.
        Assert.True(await admin.IsUserHasEditRightsOnFilialAsync(filial, user.Login));
        Assert.False(await admin.IsUserHasEditRightsOnFilialAsync(ReferenceKeys.DataArea.Ia, user.Login));
        Assert.True(await admin.IsUserHasEditRightsOnFilialAsync(filial, "admin"));
        Assert.False(await admin.IsUserHasEditRightsOnFilialAsync(ReferenceKeys.DataArea.Root, "admin"));
        // Nothing may be created in the root area, even by admin.
        await Assert.ThrowsAsync<Exception>(() => admin.AddPostAsync(new PostDto { Name = "root post", FilialId = ReferenceKeys.DataArea.Root }, "admin"));
        // A branch user is refused when creating a branch.
        await Assert.ThrowsAsync<Exception>(() => admin.AddFilialAsync(new FilialDto { Name = "south", FilialId = ReferenceKeys.DataArea.Ia }, user.Login));
    }

    [Fact]
    public async Task UsersAreCreatedUpdatedAndDeletedWithTheirChecks()
    {
        await using var scope = _db.Scope();
        var admin = Admin(scope.ServiceProvider);
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        var (filial, user) = await BranchWithUser(admin, repos, "east");

        // "EAST-user" differs from the existing "east-user" only in letter case. The call must
        // still fail with the already-exists message, so the login check ignores case.
        var duplicate = await Assert.ThrowsAsync<Exception>(() => admin.AddUserAsync(new UserProfileSecurityDto { Name = "other", Login = "EAST-user", FilialId = filial }, "admin"));
        Assert.Contains("уже существует", duplicate.Message);
        // An empty display name is refused.
        await Assert.ThrowsAsync<Exception>(() => admin.AddUserAsync(new UserProfileSecurityDto { Name = "", Login = "nameless", FilialId = filial }, "admin"));

        user.Name = "East Renamed";
        // Roles are sent as integer values of the Roles enum and read back as the enum.
        user.RoleValues = new[] { (int)Roles.Tutor };
        await admin.UserUpdateAsync(user, "admin");
        var stored = (await admin.GetUserAsync(user.Login)).Data;
        Assert.Equal(("East Renamed", Roles.Tutor), (stored.Name, stored.Roles));

        // A login that does not exist cannot delete users.
        await Assert.ThrowsAsync<Exception>(() => admin.DeleteUsersAsync(new[] { user.Id }, "nobody"));
        // The deletion returns the deleted accounts, here exactly the one login.
        Assert.Equal(new[] { user.Login }, (await admin.DeleteUsersAsync(new[] { user.Id }, "admin")).Select(m => m.Login));
        Assert.False(await repos.UserRepository.UserExist(user.Login));
        var adminId = await repos.UserRepository.GetIdByLoginAsync("admin");
        // Admin cannot delete its own account.
        await Assert.ThrowsAsync<Exception>(() => admin.DeleteUsersAsync(new[] { adminId }, "admin"));
    }

    [Fact]
    public async Task RoleUpdatesJoinTheFlagsAndRefuseOnlineUsers()
    {
        await using var scope = _db.Scope();
        var admin = Admin(scope.ServiceProvider);
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        var (_, user) = await BranchWithUser(admin, repos, "west");

        // Two separate role values are combined and stored as a single flags value.
        await admin.UpdateUsersRolesAsync(new[] { user.Id }, new[] { (int)Roles.Listener, (int)Roles.Attestable }, "admin");
        Assert.Equal(Roles.Listener | Roles.Attestable, (await repos.UserRepository.GetRolesAsync(user.Login))!.Roles);

        // A ticket that expires an hour from now makes the user count as signed in. The next call,
        // made from a second scope, must refuse to change that user's roles.
        var ticket = new AuthenticationTicket(DateTime.UtcNow.AddHours(1), new byte[] { 1 });
        await repos.UserRepository.UpdateTicketByLoginAsync(user.Login, "west-key", AuthenticationTicket.Serialize(ticket));
        await using var request = _db.Scope();
        await Assert.ThrowsAsync<Exception>(() => Admin(request.ServiceProvider).UpdateUsersRolesAsync(new[] { user.Id }, new[] { (int)Roles.Tutor }, "admin"));
    }

    [Fact]
    public async Task LogsAreClearedByAgeAndOnlyBySystemDataEditors()
    {
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        var (_, user) = await BranchWithUser(Admin(scope.ServiceProvider), repos, "logs");
        var sessions = new SessionLogService(repos, scope.ServiceProvider.GetRequiredService<IReportGenerator>());
        // One entry is dated 40 days back and the other keeps its default date, so an age limit
        // between the two separates them.
        await repos.SessionLogRepository.AddAsync(new[] { new SessionLog("old-login", "Old", "::1") { DateOfChange = DateTime.UtcNow.AddDays(-40) }, new SessionLog("new-login", "New", "::1") });

        // The string overload clears as the given user, and a plain branch user is refused.
        await Assert.ThrowsAsync<Exception>(() => sessions.ClearAsync(user.Login));
        // The integer overload clears by age. With 30, the 40-day-old entry goes and the newer one
        // stays.
        await sessions.ClearAsync(30);

        var left = (await repos.SessionLogRepository.GetAllAsync()).Select(m => m.Login).ToList();
        Assert.Contains("new-login", left);
        Assert.DoesNotContain("old-login", left);
    }

    [Fact]
    public async Task ApiCallsNeedAKeyMadeInTheApiSettings()
    {
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        // The API key is created through the API settings service, acting as admin.
        await new ApiSettingService(repos, scope.ServiceProvider.GetRequiredService<IReportGenerator>())
            .CreateAsync(new AssemblyGlobalConfigDto { Name = "reporting", SecretKey = "s3cret" }, "admin");
        var api = new ApiService(repos);

        // A random Guid is accepted as long as the secret matches a stored key. A wrong secret
        // throws.
        await api.TestingApiAsync(Guid.NewGuid(), "s3cret");
        await Assert.ThrowsAsync<Exception>(() => api.TestingApiAsync(Guid.NewGuid(), "guess"));
        // The same key also lets the caller read the branch list, which includes the executive
        // office.
        Assert.Contains(await api.GetFilialsAsync(Guid.NewGuid(), "s3cret"), m => m.Id == ReferenceKeys.DataArea.Ia);
    }

    [Fact]
    public async Task TestingIsAllowedOnlyFromTheBranchsAddresses()
    {
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        // Allowed addresses are a semicolon-separated list. Here that is a pattern with wildcard
        // last two parts and one exact address.
        var (filial, _) = await BranchWithUser(Admin(scope.ServiceProvider), repos, "ips", "10.20.*.*;192.168.7.9");
        var program = new ProgramService(repos);

        Assert.True(await program.AccessToTestingByIPAllowed(filial, "10.20.3.4", "admin"));
        Assert.True(await program.AccessToTestingByIPAllowed(filial, "192.168.7.9", "admin"));
        Assert.False(await program.AccessToTestingByIPAllowed(filial, "10.21.3.4", "admin"));
        // The executive office has no list set here, so it refuses the very address the new branch
        // allows.
        Assert.False(await program.AccessToTestingByIPAllowed(ReferenceKeys.DataArea.Ia, "10.20.3.4", "admin"));
    }

    [Fact]
    public async Task WithoutALicenceLoginsAreRefusedAndSessionsEnd()
    {
        await using var scope = _db.Scope();
        var admin = Admin(scope.ServiceProvider);
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        var (_, user) = await BranchWithUser(admin, repos, "licence");

        // The test depends on there being no licence file in the test output directory.
        var missing = await Assert.ThrowsAsync<Exception>(() => Settings(scope.ServiceProvider).GetLicenseAsync(AppContext.BaseDirectory));
        Assert.Contains("Лицензионный файл отсутствует", missing.Message);
        // A wrong password fails with the wrong-password message instead of the licence one, so
        // the password is checked before the licence.
        Assert.Contains("неверное", (await Assert.ThrowsAsync<Exception>(() => admin.UserLoginAsync(user.Login, "wrong", AppContext.BaseDirectory))).Message.ToLower());
        // The correct password gets past that check and then fails on the missing licence.
        Assert.Contains("Лицензионный файл отсутствует", (await Assert.ThrowsAsync<Exception>(() => admin.UserLoginAsync(user.Login, "pw", AppContext.BaseDirectory))).Message);

        // A live ticket is written under a known key so the logout can be observed.
        var ticket = new AuthenticationTicket(DateTime.UtcNow.AddHours(1), new byte[] { 7 });
        await repos.UserRepository.UpdateTicketByLoginAsync(user.Login, "licence-key", AuthenticationTicket.Serialize(ticket));
        await using var request = _db.Scope();
        // With no licence, this call removes the ticket, and the later lookup by key returns null.
        await Admin(request.ServiceProvider).LogoutUsersIfLicenseViolated(AppContext.BaseDirectory);
        Assert.Null(await repos.UserRepository.GetTicketByKeyAsync("licence-key"));
    }

    [Fact]
    public async Task ProfileNoticeReachesTheSmtpServer()
    {
        await using var scope = _db.Scope();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        // Points the SMTP settings at a local server on port 2525.
        await Settings(scope.ServiceProvider).UpdateSmtpConfigAsync(new SmtpConfigDto { Host = "127.0.0.1", Port = 2525, From = "we@localhost" }, "admin");
        // The Guid in the branch name makes the e-mail address unique, so mail left by an earlier
        // run cannot satisfy the check.
        var (_, user) = await BranchWithUser(Admin(scope.ServiceProvider), repos, $"mail{Guid.NewGuid():N}");

        await new AlertService(repos).AddNotifyUpdateProfile(NotificationEvent.ProfileAdd, user, "admin");

        // The message may arrive after the call returns, so the loop checks the drop directory
        // every 200 ms for up to 20 seconds.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!Directory.EnumerateFiles("/var/tmp/we-mail/new").Any(f => File.ReadAllText(f).Contains(user.Email)) && DateTime.UtcNow < deadline)
            await Task.Delay(200);
        // The final assertion repeats the search, so the test fails if the mail never came.
        Assert.Contains(Directory.EnumerateFiles("/var/tmp/we-mail/new"), f => File.ReadAllText(f).Contains(user.Email));
    }

    [Fact]
    public async Task AlertAutocompleteMatchesTheTypedTermTrimmedAndInLowerCase()
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        // The seeded admin account becomes the owner of the alert.
        var admin = ctx.Set<User>().Single(u => u.Login == "admin");
        // The alert is added straight through the EF context, with no service call.
        ctx.Add(new UserAlert(NotificationCategory.SectionUpdate, NotificationEvent.SectionAdd, "Section Permits added", admin.Id, ReferenceKeys.DataArea.Ia, "tester"));
        await ctx.SaveChangesAsync();

        var found = await new AlertService(scope.ServiceProvider.GetRequiredService<IRepositoryManager>())
            .GetUserAlertAutocompleteRecordsAsync(new SearchTableDto { search_param = 1, search_data = " PERMITS " }, "admin");
        Assert.Equal(new[] { "Section Permits added" }, found.Data);
    }
}
