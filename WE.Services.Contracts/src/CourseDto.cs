/*
 * Describes a course with its testing regulation, department and flags, on top of the numbered,
 * named, filial-bound fields of ReferenceBranchDto. Each of the two ControlComponents arguments is
 * stored twice: as an int array from GetArrayValues and as text from the Description extension.
 * The enum values themselves are not kept.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class CourseDto : ReferenceBranchDto
{
    public Guid? TestingRegulationId { get; set; }
    /// <summary>
    /// The name properties are get-only, so only the constructor fills them; a parameterless
    /// instance leaves them null, while the matching Id properties can still be set.
    /// </summary>
    public string TestingRegulationName { get; }
    public bool IncludeInControlAll { get; set; }
    public bool AvailableForLearning { get; set; }
    public bool ShowProtocol { get; set; }
    public bool Internal { get; set; }
    public string RequiredTestingName { get; }
    public int[] RequiredTestingValues { get; set; }
    public int[] IntermediateAttestationValues { get; set; }
    public string IntermediateAttestationName { get; }
    public double IntermediateAttestationBall { get; set; }
    public Guid? DepartmentId { get; set; }
    public string DepartmentName { get; }

    public CourseDto() { }

    public CourseDto(Guid id, int? num, string name,
        Guid? testingRegulationId, string testingRegulationName,
        bool @internal, bool includeInControlAll, bool availableForLearning, bool showProtocol,
        ControlComponents requiredTesting, ControlComponents intermediateAttestation, double intermediateAttestationBall,
        Guid? departmentId, string departmentName,
        Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
        AvailableForLearning = availableForLearning;
        TestingRegulationId = testingRegulationId;
        TestingRegulationName = testingRegulationName;
        Internal = @internal;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        DepartmentId = departmentId;
        DepartmentName = departmentName;
        // The Values arrays can be set, so after construction they can drift from the Name text
        // computed here from the same enum.
        RequiredTestingValues = requiredTesting.GetArrayValues();
        RequiredTestingName = requiredTesting.Description();
        IntermediateAttestationValues = intermediateAttestation.GetArrayValues();
        IntermediateAttestationName = intermediateAttestation.Description();
        IntermediateAttestationBall = intermediateAttestationBall;
    }
}
