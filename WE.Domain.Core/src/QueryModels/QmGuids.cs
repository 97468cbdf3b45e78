/*
 * Bundles an id with a list of GUIDs and an optional filial id.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmGuids : QmBase
{
	public readonly Guid? FilialId;
	public readonly IReadOnlyList<Guid> Guids;

	public QmGuids(Guid id, IReadOnlyList<Guid> guids) : base(id)
	{
		Guids = guids;
	}
	
	/// <summary>
	/// Chains to the first constructor, which leaves FilialId null, and then sets it.
	/// </summary>
	public QmGuids(Guid id, IReadOnlyList<Guid> guids, Guid? filialId) : this(id, guids)
	{
		FilialId = filialId;
	}
}
