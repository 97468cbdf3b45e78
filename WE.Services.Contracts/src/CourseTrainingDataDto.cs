/*
 * Carries a course's control settings for training. The constructor sets the get-only control
 * values, while Redirect and the two result marks are not taken by it and stay null until
 * assigned. There is no parameterless constructor.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class CourseTrainingDataDto : BaseDto
{
    public ControlComponents RequiredTesting { get; }
    public ControlComponents IntermediateAttestation { get; }
    public bool AvailableForLearning { get;}
    public double IntermediateAttestationBall { get; }
    public string Redirect { get; set; }
    public string RequiredResultMark { get; set; }
    public string IntermediateResultMark { get; set; }

    public CourseTrainingDataDto(Guid id, ControlComponents requiredTesting, ControlComponents intermediateAttestation, bool availableForLearning, double intermediateAttestationBall) : base(id)
    {
        AvailableForLearning = availableForLearning;
        RequiredTesting = requiredTesting;
        IntermediateAttestation = intermediateAttestation;
        IntermediateAttestationBall = intermediateAttestationBall;
    }
}
