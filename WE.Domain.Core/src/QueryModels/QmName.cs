/*
 * Pairs an id with a display name.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmName : QmBase
{
	public readonly string Name;

	public QmName(Guid id, string name) : base(id)
	{
		Name = name;
	}
}
