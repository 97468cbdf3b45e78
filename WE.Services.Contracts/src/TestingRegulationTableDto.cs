/*
 * Adds a course count to a testing regulation for table display. It builds through the short base
 * constructor, so the thresholds, commission and exam options stay at their defaults.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class TestingRegulationTableDto : TestingRegulationDto
{
    public int CourseCount { get; }
    
    public TestingRegulationTableDto() { }

    public TestingRegulationTableDto(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType, int testTime, int nextTesting,
        Guid? filialId,
        string filialName, string userHasChanged, DateTime dateOfChange, int courseCount) : base(id, num, name, @internal, evaluationType, testTime,
        nextTesting,
        filialId, filialName, userHasChanged, dateOfChange)
    {
        CourseCount = courseCount;
    }
}
