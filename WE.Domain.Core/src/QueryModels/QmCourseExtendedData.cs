/*
 * Carries a course's number, name, internal flag and extended module list, so callers get the
 * course and its modules together.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseExtendedData : QmBase
{
	public readonly int? Num;
	public readonly string Name;
	public readonly bool Internal;
	public readonly IReadOnlyList<QmModuleExtended> Modules;
	/// <summary>
	/// Nullable here, unlike the non-null score in the course snapshot.
	/// </summary>
	public readonly double? IntermediateAttestationBall;

	public QmCourseExtendedData(Guid id, int? num, string name, bool @internal, double? intermediateAttestationBall, IReadOnlyList<QmModuleExtended> modules) :
		base(id)
	{
		Num = num;
		Name = name;
		Internal = @internal;
		IntermediateAttestationBall = intermediateAttestationBall;
		Modules = modules;
	}
}
