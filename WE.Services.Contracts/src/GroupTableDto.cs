/*
 * Extends a group with its end-of-training status and its course, user and representative counts
 * for table display.
 */
using System;
using WE.Common.Extensions;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class GroupTableDto : GroupDto
{
    public string Status { get; }
    public int CourseCount { get;  }
    public int UserCount { get; }
    public int RepresentCount { get; }

    public GroupTableDto()
    {
    }

    public GroupTableDto(
        Guid id,
        int? num,
        string name,
        int? alertAboutEnd,
        Guid? filialId,
        string filialName,
        string userHasChanged,
        DateTime dateOfChange,
        DateTime? endDate,
        int courseCount,
        int userCount,
        int representCount
        ) : base(id, num, name, alertAboutEnd, filialId, filialName, userHasChanged, dateOfChange)
    {
        Status = GetStatusEndTraining(endDate, alertAboutEnd.GetValueOrDefault());
        CourseCount = courseCount;
        UserCount = userCount;
        RepresentCount = representCount;
    }

    /// <summary>
    /// Returns "success", "warning" or "danger". No end date gives success, and an end date equal
    /// to MinValue after ToLocalTime gives danger. Otherwise the whole days left until the end are
    /// compared with alertAboutEnd: with 7, ten days left gives success, five gives warning and
    /// minus one gives danger. TimeSpan.Days truncates toward zero, so an end twelve hours in the
    /// past still counts as 0 and gives warning.
    /// </summary>
    public string GetStatusEndTraining(DateTime? endDate, int alertAboutEnd)
    {
        if (!endDate.HasValue)
        {
            return "success";
        }
        endDate = endDate.Value.ToLocalTime();
        if (endDate.Value == DateTime.MinValue)
        {
            return "danger";
        }

        var day = (int)(endDate.Value - DateTime.UtcNow).Days;
        return day > alertAboutEnd ? "success" : day <= alertAboutEnd && day >= 0 ? "warning" : "danger";
    }
}
