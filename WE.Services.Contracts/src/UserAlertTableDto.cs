/*
 * Adds a viewed flag and a filial name to a user alert for table display; the base constructor
 * already converts the change date to local time.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class UserAlertTableDto : UserAlertDto
{
    public bool Viewed { get; set; }
    public string FilialName { get; }

    public UserAlertTableDto() { }

    public UserAlertTableDto(Guid id, NotificationEvent @event, string message, bool viewed, string filialName, string userHasChanged, DateTime dateOfChange) : base(id, @event, message, userHasChanged, dateOfChange)
    {
        Message = message;
        Viewed = viewed;
        FilialName = filialName;
    }
}
