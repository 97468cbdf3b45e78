using WE.Common.Security;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using Xunit;

namespace WE.Tests;

/// <summary>
/// Rules of the lower parts (002, 003, 009) that the jobs rest on.
/// </summary>
public class ContractRulesTests
{
    [Fact]
    public void StoredPasswordsSurviveTheDesRoundTripAndReachTheConfig()
    {
        var stored = DES.Encrypt("s3cret пароль");
        Assert.NotEqual("s3cret пароль"u8.ToArray(), stored);
        var config = new RspConfigDto(Guid.NewGuid(), "rsp", stored, "http://127.0.0.1:5090", "02:00", Days.Monday, "admin", DateTime.UtcNow);
        Assert.Equal("s3cret пароль", config.Password);
        Assert.Null(DES.Encrypt(""));
        Assert.Equal(string.Empty, DES.Decrypt(null));
    }

    [Fact]
    public void DocumentBookmarksAreDistinctAndInNaturalOrder()
    {
        var dto = new DocumentTrainingDto(Guid.NewGuid(), true, true, null,
            new List<string> { "п.10", "п.2", "п.1", "п.2", "Глава 3" });
        Assert.Equal(new[] { "Глава 3", "п.1", "п.2", "п.10" }, dto.BookMarks);
    }

    [Fact]
    public void FlagRolesGiveTheirValuesAndNames()
    {
        var profile = new UserProfileDto(1, "Иванов Иван", "dom\\ivanov", "i@we.local", Roles.Tutor | Roles.Methodist, null, "ЦА");
        Assert.Equal(new[] { 4, 8 }, profile.RoleValues);
        Assert.Equal("Тьютор, Методист", profile.RoleNames);
        Assert.Empty(new UserProfileDto(1, "x", "y", null, Roles.User, null, "").RoleValues);
    }

    [Theory]
    [InlineData(EvaluationSystem.FourPointSystem, 80.0, "4")]
    [InlineData(EvaluationSystem.FourPointSystem, 59.9, "2")]
    [InlineData(EvaluationSystem.CreditNonRecognition, 60.0, "Сдано")]
    [InlineData(EvaluationSystem.CreditNonRecognition, 10.0, "не сдано")]
    [InlineData(EvaluationSystem.PointSystem, 4.125, "4.13")]
    public void MarksFollowTheEvaluationSystem(EvaluationSystem system, double score, string expected)
    {
        var mark = ProtocolMarkDto.MarkCast(system, AssessmentType.CommissionedNotHanded, score, 90, 75, 60);
        Assert.Equal(expected, mark.Replace(',', '.'));
    }
}
