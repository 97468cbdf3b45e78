/*
 * Bundles user alert rows under one date; both are get-only and set only by the constructor.
 */
using System;
using System.Collections.Generic;

namespace WE.Services.Contracts;

public sealed class RssDto
{
    public DateTime Date { get; }
    public IReadOnlyList<UserAlertTableDto> Alerts { get; }

    public RssDto() { }

    public RssDto(DateTime date, IReadOnlyList<UserAlertTableDto> alerts)
    {
        Date = date;
        Alerts = alerts;
    }
}
