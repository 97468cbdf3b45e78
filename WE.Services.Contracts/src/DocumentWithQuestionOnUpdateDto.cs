/*
 * Row for a document whose questions are due for update, with section, departments and curator
 * emails as plain strings. Display attributes give three of the columns their labels.
 */
using System.ComponentModel.DataAnnotations;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DocumentWithQuestionOnUpdateDto(Guid id, int? num, string name, string? sectionName, DateTime? questionsOnUpdating, string departments, string curatorEmails)
            : BaseDto(id)
{
    public int? Num { get; set; } = num;

    public string Name { get; set; } = name;

    [Display(Name = "Раздел")]
    public string? SectionName { get; set; } = sectionName;

    [Display(Name = "Необходимо обновить вопросов")]
    public DateTime? QuestionsOnUpdating { get; set; } = questionsOnUpdating;

    [Display(Name = "Отдел")]
    public string Departments { get; set; } = departments;

    /// <summary>
    /// Whole days from questionsOnUpdating to UtcNow, fixed at construction, so the input is read
    /// as UTC. A date 3.5 days ago gives 3, a date two days ahead gives -2, and no date gives 0.
    /// </summary>
    public int Days { get; set; } = questionsOnUpdating.HasValue ? (DateTime.UtcNow - questionsOnUpdating.Value).Days : 0;

    public string CuratorEmails { get; set; } = curatorEmails;
}
