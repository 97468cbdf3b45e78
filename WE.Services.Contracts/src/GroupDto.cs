/*
 * Adds an optional alert threshold to the reference fields of a group. GroupTableDto reads it as a
 * number of days and treats null as zero.
 */
using System;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class GroupDto : ReferenceBranchDto
{
    public int? AlertAboutEnd { get; set; }

    public GroupDto() { }

    public GroupDto(Guid id, int? num, string name, int? alertAboutEnd, Guid? filialId,
        string filialName, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
        AlertAboutEnd = alertAboutEnd;
    }
}
