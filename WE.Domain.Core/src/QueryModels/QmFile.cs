/*
 * Holds a file's raw bytes and its extension under the base Id.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmFile : QmBase
{
	public readonly byte[] Data;
	public readonly string Extension;

	public QmFile(Guid id, byte[] data, string extension) : base(id)
	{
		Data = data;
		Extension = extension;
	}
}
