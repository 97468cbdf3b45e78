/*
 * Adds a joined list of representative names to a group table row.
 */
using System;
using System.Collections.Generic;

namespace WE.Services.Contracts;

public sealed class UserGroupTableDto : GroupTableDto
{
    public string Represents { get; }

    public UserGroupTableDto()
    {
    }

    public UserGroupTableDto(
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
        int representCount,
        List<string> represents
        ) : base(id, num, name, alertAboutEnd, filialId, filialName, userHasChanged, dateOfChange, endDate, courseCount, userCount, representCount)
    {
        // Joins the names with "; ", so ["A", "B"] becomes "A; B" and an empty list gives an empty
        // string. A null list makes string.Join throw ArgumentNullException.
        Represents = string.Join("; ", represents);
    }
}
