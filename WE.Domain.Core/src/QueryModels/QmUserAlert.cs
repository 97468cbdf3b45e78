/*
 * An alert record holding its notification event and message text, with change audit data kept by
 * the base.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmUserAlert : QmChanged
{
	public readonly NotificationEvent Event;
	public readonly string Message;
 
	public QmUserAlert(Guid id, NotificationEvent @event, string message, string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
	{
		Event = @event;
		Message = message;
	}
}
