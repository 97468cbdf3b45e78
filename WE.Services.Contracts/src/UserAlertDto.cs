/*
 * Carries a user alert with the event as Description text and a message that can still be set.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class UserAlertDto : ChangedDto
{
    public string Event { get; }
    public string Message { get; set; }

    public UserAlertDto() { }

    public UserAlertDto(Guid id, NotificationEvent @event, string message, string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        Event = @event.Description();
        Message = message;
        // Overwrites the DateOfChange stored by ChangedDto with its local-time form, so readers
        // see local time.
        DateOfChange = dateOfChange.ToLocalTime();
    }
}
