/*
 * Carries testing settings for a course: where it is tested, under which program and regulation,
 * by which control methods, and when the next testing falls. CourseTestItemDataDto holds four
 * count arrays of two elements each.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class CourseTestItemDataDto
{
    public int[] TheoryTestItemCount { get; }
    public int[] TrainingTestItemCount { get; }
    public int[] SequenceTaskTestItemCount { get; }
    public int[] ProgrammableTaskTestItemCount { get; }

    /// <summary>
    /// Each array is allocated with two zeroed slots; the properties are get-only, but the slots
    /// can be written.
    /// </summary>
    public CourseTestItemDataDto()
    {
        TheoryTestItemCount = new int[2];
        TrainingTestItemCount = new int[2];
        SequenceTaskTestItemCount = new int[2];
        ProgrammableTaskTestItemCount = new int[2];
    }
}

public class CourseTestingDataDto
{
    public Guid? TestingPlaceId { get; set; }
    public string TestingPlaceName { get; set; }
    public Guid? ProgramId { get; set; }
    public string ProgramName { get; set; }
    public Guid? TestingRegulationId { get; set; }
    public string TestingRegulationName { get; set; }
    public bool HideRemainingTime { get; set; }
    public ControlComponents ControlMethod { get; set; }
    public int[] ControlMethodValues { get; set; }
    public DateTime DateNextTesting { get; set; }

    public CourseTestingDataDto() { }

    public CourseTestingDataDto(
        Guid? programId,
        string programName,
        Guid? testingRegulationId,
        string testingRegulationName,
        bool hideRemainingTime, 
        int nextTesting,
        Guid? testingPlaceId, 
        string testingPlaceName,
        ControlComponents controlMethods)
    {
        TestingPlaceId = testingPlaceId;
        TestingPlaceName = testingPlaceName;
        ProgramId = programId;
        ProgramName = programName;
        TestingRegulationId = testingRegulationId;
        TestingRegulationName = testingRegulationName;
        HideRemainingTime = hideRemainingTime;
        // The next testing date is counted from the current local time: nextTesting years ahead,
        // less one day. With nextTesting 1 it lands on the day before the same date next year;
        // with 0 it is yesterday.
        DateNextTesting = DateTime.Now.AddYears(nextTesting).AddDays(-1);
        ControlMethod = controlMethods;
        // Both the enum and its int array form are stored.
        ControlMethodValues = controlMethods.GetArrayValues();
    }
}
