/*
 * A group snapshot on the branch reference base. It adds only an optional alert-about-end value
 * and passes everything else to the base.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmGroup : QmReferenceBranch
{
	public readonly int? AlertAboutEnd;

	public QmGroup(Guid id, int? num, string name, int? alertAboutEnd, Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange) : 
		base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
	{
		AlertAboutEnd = alertAboutEnd;
	}
}
