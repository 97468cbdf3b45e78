/*
 * Adds a course count to the short form of the testing regulation, so thresholds, commission and
 * most flags stay at their defaults.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmTestingRegulationTable : QmTestingRegulation
{
	public readonly int CourseCount;

	public QmTestingRegulationTable(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType, int testTime, int nextTesting, Guid? filialId, 
		string filialName, string userHasChanged, DateTime dateOfChange, int courseCount) : base(id, num, name, @internal, evaluationType, testTime, nextTesting, 
		filialId, filialName, userHasChanged, dateOfChange)
	{
		CourseCount = courseCount;
	}
}
