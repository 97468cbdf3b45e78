/*
 * Groups a user's event subscriptions under one notification category, whose name comes from the
 * Description extension; the enum itself is not kept.
 */
using System.Collections.Generic;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class UserSubscriptionCategoryDto
{
    public string CategoryName { get; }
    public IReadOnlyList<UserSubscriptionEventDto> UserEvents { get; }

    public UserSubscriptionCategoryDto(NotificationCategory category, IReadOnlyList<UserSubscriptionEventDto> userEvents)
    {
        CategoryName = category.Description();
        UserEvents = userEvents;
    }
}
