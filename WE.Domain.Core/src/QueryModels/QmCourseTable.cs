/*
 * Extends the course snapshot with module and ticket counts for table rows.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseTable : QmCourse
{
	public readonly int ModuleCount;
	public readonly int TicketCount;

	/// <summary>
	/// Every argument except the two counts goes to the base course constructor in the same order.
	/// The non-nullable regulation and department names here are stored in the base's nullable
	/// fields.
	/// </summary>
	public QmCourseTable(Guid id, int? num, string name, Guid? testingRegulationId, string testingRegulationName, bool @internal, bool includeInControlAll, bool availableForLearning,
		bool showProtocol, ControlComponents requiredTesting, ControlComponents intermediateAttestation, double intermediateAttestationBall, Guid? departmentId, string departmentName, 
		Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange, int moduleCount, int ticketCount) : 
		base(id, num, name, testingRegulationId, testingRegulationName, @internal, includeInControlAll, availableForLearning,
			showProtocol, requiredTesting, intermediateAttestation, intermediateAttestationBall, departmentId, departmentName,
			filialId, filialName, userHasChanged, dateOfChange)
	{
		ModuleCount = moduleCount;
		TicketCount = ticketCount;
	}
}
