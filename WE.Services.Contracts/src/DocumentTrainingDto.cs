/*
 * Training options for a document keyed by the BaseDto id, with its bookmark list. No constructor
 * sets File.
 */
using WE.Common.Comparer;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DocumentTrainingDto : BaseDto
{
    public DocumentTrainingDto(Guid id, bool allowTrialQuestion, bool studyDocParts, DateTime? questionsOnUpdating, List<string> bookMarks)
                : base(id)
    {
        AllowTrialQuestion = allowTrialQuestion;
        StudyDocParts = studyDocParts;
        QuestionsOnUpdating = questionsOnUpdating?.ToLocalTime();
        // Duplicates are dropped, then the list is sorted with NaturalComparer, which is disposed
        // when the constructor ends. A null bookMarks throws at Distinct.
        BookMarks = bookMarks.Distinct().ToList();

        using var comparer = new NaturalComparer();
        BookMarks.Sort(comparer);
    }

    public bool AllowTrialQuestion { get; set; }

    public bool StudyDocParts { get; set; }

    public DateTime? QuestionsOnUpdating { get; set; }

    public List<string> BookMarks { get; set; } = [];

    public FileDto File { get; set; }
}
