/*
 * Extends the alert with a viewed flag and a filial name; the event, message and audit data go to
 * the base.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmUserAlertTable : QmUserAlert
{
	public readonly bool Viewed;
	public readonly string FilialName;

	public QmUserAlertTable(Guid id, NotificationEvent @event, string message, bool viewed, string filialName, string userHasChanged, DateTime dateOfChange) :
		base(id, @event, message, userHasChanged, dateOfChange)
	{
		Viewed = viewed;
		FilialName = filialName;
	}
}
