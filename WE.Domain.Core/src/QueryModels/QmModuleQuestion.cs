/*
 * Question model as listed within a module. Every QmQuestion argument is forwarded unchanged, and
 * two extra values are kept: the answer count and an include flag.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels
{
    public class QmModuleQuestion : QmQuestion
    {
        public readonly int AnswerCount;
        public readonly bool Include;

        /// <summary>
        /// The base arguments must follow QmQuestion's parameter order; answerCount and include are
        /// the last two parameters and are set after the base is built.
        /// </summary>
        public QmModuleQuestion(Guid id, int? num, string name, QuestionType questType, string bookMark, bool showHint, 
            double weight, Guid? documentId, string documentName, Guid? sectionId, string sectionName, Guid? filialId,
            string filialName, Guid? publisherId, string publisherName, string extension, string userHasChanged,
            DateTime dateOfChange, int answerCount, bool include) 
            : base(id, num, name, questType, bookMark, showHint, weight, documentId, documentName, sectionId, 
                sectionName, filialId, filialName, publisherId, publisherName, extension, userHasChanged, dateOfChange)
        {
            Include = include;
            AnswerCount = answerCount;
        }
    }
}
