/*
 * Groups a user's subscription events under one notification category; this type has no base Id.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmUserSubscriptionCategory
{
	public readonly NotificationCategory Category;
	public readonly IReadOnlyList<QmUserSubscriptionEvent> UserEvents;

	public QmUserSubscriptionCategory(NotificationCategory category, IReadOnlyList<QmUserSubscriptionEvent> userEvents)
	{
		Category = category;
		UserEvents = userEvents;
	}
}
