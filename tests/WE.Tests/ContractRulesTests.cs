/*
 * Checks the mark text ProtocolMarkDto.MarkCast gives for a score under each evaluation system.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using Xunit;

namespace WE.Tests;

/// <summary>
/// Rules of the contracts (009) that the jobs rest on.
/// </summary>
public class ContractRulesTests
{
    [Theory]
    [InlineData(EvaluationSystem.FourPointSystem, 80.0, "4")]
    [InlineData(EvaluationSystem.FourPointSystem, 59.9, "2")]
    [InlineData(EvaluationSystem.CreditNonRecognition, 60.0, "Сдано")]
    [InlineData(EvaluationSystem.CreditNonRecognition, 10.0, "не сдано")]
    [InlineData(EvaluationSystem.PointSystem, 4.125, "4.13")]
    public void MarksFollowTheEvaluationSystem(EvaluationSystem system, double score, string expected)
    {
        // Thresholds are 90, 75 and 60: the cases put 80 at "4" and 59.9, just under 60, at "2".
        var mark = ProtocolMarkDto.MarkCast(system, AssessmentType.CommissionedNotHanded, score, 90, 75, 60);
        // Replacing the comma makes the point-system case pass under any decimal separator.
        Assert.Equal(expected, mark.Replace(',', '.'));
    }
}
