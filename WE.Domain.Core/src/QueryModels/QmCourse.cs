/*
 * An immutable snapshot of a course. It builds on the branch reference base, which receives the
 * id, number, name, filial and change audit data. This type adds the testing regulation,
 * department, control component settings, attestation score and display flags.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmCourse : QmReferenceBranch
{
	public readonly Guid? TestingRegulationId;
	public readonly string? TestingRegulationName;
	public readonly bool IncludeInControlAll;
	public readonly bool AvailableForLearning;
	public readonly ControlComponents RequiredTesting;
	public readonly ControlComponents IntermediateAttestation;
	public readonly double IntermediateAttestationBall;
	public readonly bool ShowProtocol;
	public readonly bool Internal;
	public readonly Guid? DepartmentId;
	public readonly string? DepartmentName;

	/// <summary>
	/// Each argument is copied as given, with no defaults or checks. A null regulation or
	/// department id and name stay null, so readers must handle their absence.
	/// </summary>
	public QmCourse(Guid id, int? num, string name, Guid? testingRegulationId, string? testingRegulationName, bool @internal, bool includeInControlAll, bool availableForLearning,
		bool showProtocol, ControlComponents requiredTesting, ControlComponents intermediateAttestation, double intermediateAttestationBall, Guid? departmentId, string? departmentName,
		Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
	{
		TestingRegulationId = testingRegulationId;
		TestingRegulationName = testingRegulationName;
		Internal = @internal;
		IncludeInControlAll = includeInControlAll;
		ShowProtocol = showProtocol;
		DepartmentId = departmentId;
		DepartmentName = departmentName;
		RequiredTesting = requiredTesting;
		IntermediateAttestation = intermediateAttestation;
		IntermediateAttestationBall = intermediateAttestationBall;
		AvailableForLearning = availableForLearning;
	}
}
