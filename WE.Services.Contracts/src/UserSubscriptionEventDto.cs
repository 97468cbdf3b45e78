/*
 * Reports one notification event, as Description text, and whether the user is subscribed to it,
 * under the id from BaseDto.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class UserSubscriptionEventDto : BaseDto
{
    public string EventName { get; }
    public bool IsSubscrip { get; }

    public UserSubscriptionEventDto(Guid id, NotificationEvent @event, bool isSubscrip) : base(id)
    {
        EventName = @event.Description();
        IsSubscrip = isSubscrip;
    }
}
