/*
 * Links a group to a training program for a date range and a training form, and stores both dates
 * in UTC. The constructor and Update each pass the acting user name to the ChangedByEntity base.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Программа обучения для группы
/// </summary>
public sealed class GroupProgram : ChangedByEntity
{
    public Guid ProgramId
    {
        get;
        set;
    }
    public Program? Program
    {
        get;
        set;
    }
    public Guid GroupId
    {
        get;
        set;
    }
    public Group? Group
    {
        get;
        set;
    }
    public DateTime StartDate
    {
        get;
        set;
    }
    public DateTime EndDate
    {
        get;
        set;
    }
    public CourseAssignment TrainingForm
    {
        get;
        set;
    }

    public GroupProgram()
    {
    }

    public GroupProgram(Guid programId, Guid groupId, DateTime startDate, DateTime endDate, CourseAssignment trainingForm, string userHasChanged) : base(userHasChanged)
    {
        ProgramId = programId;
        GroupId = groupId;
        // ToUniversalTime leaves Utc values unchanged, converts Local values, and treats
        // Unspecified values as local time. So a date passed with an unspecified kind is shifted
        // by the server's time zone before it is stored.
        StartDate = startDate.ToUniversalTime();
        EndDate = endDate.ToUniversalTime();
        TrainingForm = trainingForm;
    }

    /// <summary>
    /// GroupId is not a parameter here. A link can be moved to another program or given new dates
    /// and form, but it stays with the same group.
    /// </summary>
    public void Update(Guid programId, DateTime startDate, DateTime endDate, CourseAssignment trainingForm, string userHasChanged)
    {
        ProgramId = programId;
        StartDate = startDate.ToUniversalTime();
        EndDate = endDate.ToUniversalTime();
        TrainingForm = trainingForm;
        base.Update(userHasChanged);
    }
}
