/*
 * A module snapshot for table rows that adds a course count and one combined component count.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmModuleTable : QmModule
{
	public readonly int CourseCount;
	public readonly int ComponentCount;

	public QmModuleTable(Guid id, int? num, string name, bool @internal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating,
		bool intermediateAttestation, ComponentType componentType, QmName publisher, Guid? filialId, string filialName,
		string userHasChanged, DateTime dateOfChange, int documentCount, int sequenceCount, int programmableCount, int trainingCount, int courseCount):
		base(id, num, name, @internal, includeInControlAll, showProtocol, saveMaximumRating, 
			intermediateAttestation, componentType, publisher, filialId, filialName, userHasChanged, dateOfChange)
	{
		CourseCount = courseCount;
		// Adds up the four per-kind counts and keeps only the total. For example, 3 documents, 1
		// sequence, 0 programmable and 2 training give 6.
		ComponentCount = documentCount + sequenceCount + programmableCount + trainingCount;
	}
}
