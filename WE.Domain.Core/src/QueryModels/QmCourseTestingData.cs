/*
 * Gathers what a course needs for testing: its name and regulation, the required testing and
 * attestation components, the filial, the component types in use and the ticket count.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseTestingData : QmBase
{
	public readonly string Name;
	public readonly Guid? TestingRegulationId;
	public readonly string? TestingRegulationName;
	public readonly ControlComponents RequiredTesting;
	public readonly ControlComponents IntermediateAttestation;
	public readonly bool HideRemainingTime;
	public readonly int NextTesting;
	public readonly Guid? FilialId;
	public readonly string? FilialName;
	public readonly IReadOnlyList<ComponentType> ComponentTypes;
	public readonly int TicketCount;

	/// <summary>
	/// Unlike the other values, the two nullable settings are collapsed to defaults. A missing
	/// hideRemainingTime becomes false and a missing nextTesting becomes 0, so readers never see
	/// null for them.
	/// </summary>
	public QmCourseTestingData(Guid id, string name, ControlComponents requiredTesting, ControlComponents intermediateAttestation,
		Guid? testingRegulationId, string? testingRegulationName, bool? hideRemainingTime, int? nextTesting,
		Guid? filialId, string? filialName, List<ComponentType> componentTypes, int ticketCount) : base(id)
	{
		
		Name = name;
		TestingRegulationId = testingRegulationId;
		TestingRegulationName = testingRegulationName;
		NextTesting = nextTesting ?? 0;
		HideRemainingTime = hideRemainingTime ?? false;
		FilialId = filialId;
		FilialName = filialName;
		RequiredTesting = requiredTesting;
		IntermediateAttestation = intermediateAttestation;
		// The caller's list reference is stored. The read-only field type only limits changes made
		// through this object.
		ComponentTypes = componentTypes;
		TicketCount = ticketCount;
	}
}
