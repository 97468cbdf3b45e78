/*
 * Holds a list of alerts and a total that is passed in separately rather than counted from the
 * list.
 */
using System.Collections.Generic;

namespace WE.Services.Contracts;

public sealed class UserAlertsDto
{
    public IReadOnlyList<UserAlertDto> Alerts { get; }
    public int Total { get; }

    public UserAlertsDto(IReadOnlyList<UserAlertDto> alerts, int total)
    {
        Alerts = alerts;
        Total = total;
    }
}
