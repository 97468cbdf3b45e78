/*
 * Question row within a module. It forwards the question data to QuestionDto and adds a read-only
 * answer count and an Include flag.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts
{
    public class ModuleQuestionDto : QuestionDto
    {
        public int AnswerCount { get; }

        public bool Include { get; }

        public ModuleQuestionDto()
        {
        }

        public ModuleQuestionDto(
            Guid id,
            int? num,
            string name,
            QuestionType questType,
            string bookMark,
            bool showHint,
            double weight,
            Guid? documentId,
            string documentName,
            Guid? sectionId,
            string sectionName,
            Guid? filialId,
            string filialName,
            Guid? publisherId,
            string publisherName,
            string extension,
            string userHasChanged,
            DateTime dateOfChange,
            int answerCount,
            bool include) : base(
            id,
            num,
            name,
            questType,
            bookMark,
            showHint,
            weight,
            documentId,
            documentName,
            sectionId,
            sectionName,
            filialId,
            filialName,
            publisherId,
            publisherName,
            extension,
            userHasChanged,
            dateOfChange)
        {
            // answerCount and include are the last two parameters and the only ones kept here.
            // Neither property has a setter, so an instance made with the empty constructor keeps
            // 0 and false.
            Include = include;
            AnswerCount = answerCount;
        }
    }
}
