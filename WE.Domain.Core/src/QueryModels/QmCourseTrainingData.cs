/*
 * Carries the course settings used for training: the required testing and attestation components,
 * whether the course is available for learning, and the attestation score.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseTrainingData : QmBase
{
	public readonly ControlComponents RequiredTesting;
	public readonly ControlComponents IntermediateAttestation;
	public readonly bool AvailableForLearning;
	public readonly double IntermediateAttestationBall;

	public QmCourseTrainingData(Guid id, ControlComponents requiredTesting, ControlComponents intermediateAttestation, bool availableForLearning, double intermediateAttestationBall) : 
		base(id)
	{
		AvailableForLearning = availableForLearning;
		RequiredTesting = requiredTesting;
		IntermediateAttestation = intermediateAttestation;
		IntermediateAttestationBall = intermediateAttestationBall;
	}
}
