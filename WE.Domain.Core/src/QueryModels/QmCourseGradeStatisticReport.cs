/*
 * Groups per-module grade statistics under a program name, a module name and an attestation value,
 * for use as a report row.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseGradeStatisticReport : QmBase
{
	public readonly string ProgramName;
	public readonly double IntermediateAttestation;
	public readonly string ModuleName;
	public readonly IReadOnlyList<QmModuleGradeStatistic> GradeStatistics;

	/// <summary>
	/// The program id becomes the base Id, so the report is identified by its program.
	/// </summary>
	public QmCourseGradeStatisticReport(Guid programId, string programName, double intermediateAttestation, string moduleName, IReadOnlyList<QmModuleGradeStatistic> gradeStatistics) : 
		base(programId)
	{
		ProgramName = programName;
		IntermediateAttestation = intermediateAttestation;
		ModuleName = moduleName;
		GradeStatistics = gradeStatistics;
	}
}
