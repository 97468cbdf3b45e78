/*
 * Extends a course row with module and ticket counts for a table. The constructor passes every
 * course argument to CourseDto in the same order and adds the two counts. The counts are get-only
 * and stay zero on a parameterless instance.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class CourseTableDto : CourseDto
{
    public int ModuleCount { get; }
    public int TicketCount { get; }

    public CourseTableDto() { }

    public CourseTableDto(Guid id, int? num, string name,
        Guid? testingRegulationId, string testingRegulationName,
        bool @internal, bool includeInControlAll, bool availableForLearning , bool showProtocol,
        ControlComponents requiredTesting, ControlComponents intermediateAttestation, double intermediateAttestationBall,
        Guid? departmentId, string departmentName,
        Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange,
        int moduleCount, int ticketCount)
        : base(id, num, name, testingRegulationId, testingRegulationName, @internal, includeInControlAll, availableForLearning, showProtocol,
            requiredTesting, intermediateAttestation, intermediateAttestationBall, departmentId, departmentName,
            filialId, filialName, userHasChanged, dateOfChange)
    {
        ModuleCount = moduleCount;
        TicketCount = ticketCount;
    }
}
