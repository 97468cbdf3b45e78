/*
 * Carries one notification template for display and editing. The constructor turns the event,
 * category and roles enums into text through the Description extension and keeps the category enum
 * alongside its text. Who changed it and when are recorded through ChangedDto.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class AlertTemplateDto : ChangedDto
{
    public string EventName { get; }
    public string CategoryName { get; }
    public NotificationCategory Category { get; }
    public string RoleNames { get; }
    public string DefaultTemplate { get; }
    /// <summary>
    /// Only the user template can be set after construction; the default template stays as
    /// constructed.
    /// </summary>
    public string UserTemplate { get; set; }
    public AlertTemplateDto() { }

    public AlertTemplateDto(
        Guid id,
        NotificationEvent @event,
        NotificationCategory category,
        Roles roles,
        string defaultTemplate,
        string userTemplate,
        string userHasChanged,
        DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        EventName = @event.Description();
        CategoryName = category.Description();
        Category = category;
        RoleNames = roles.Description();
        DefaultTemplate = defaultTemplate;
        UserTemplate = userTemplate;
    }
}
