/*
 * Holds an alert's default text template and a user-specific one, identified by the base Id.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmAlertTemplate : QmBase
{
	public readonly string DefaultTemplate;
	public readonly string UserTemplate;

	public QmAlertTemplate(Guid id, string defaultTemplate, string userTemplate) : base(id)
	{
		DefaultTemplate = defaultTemplate;
		UserTemplate = userTemplate;
	}
}
