/*
 * Records whether one notification event is subscribed, identified by the base Id.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmUserSubscriptionEvent : QmBase
{
	public readonly NotificationEvent Event;
	public readonly bool IsSubscrip;

	public QmUserSubscriptionEvent(Guid id, NotificationEvent @event, bool isSubscrip) : base(id)
	{
		Event = @event;
		IsSubscrip = isSubscrip;
	}
}
