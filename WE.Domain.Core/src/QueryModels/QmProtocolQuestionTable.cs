/*
 * Protocol row for one question that keeps the question's own data and also reduces the answer
 * list into counts of all, selected and correctly selected answers.
 */
using WE.Domain.Core.QueryModels.Base;
using System;
using WE.Domain.Core.Enums;
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProtocolQuestionTable : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        public readonly QuestionType QuestType;
        public readonly Guid? DocumentId;
        public readonly string DocumentName;
        public readonly string BookMark;
        public readonly int AnswerCount;
        public readonly int SelectedCount;
        public readonly int CorrectedCount;

        public QmProtocolQuestionTable(
            Guid id,
            int? num,
            string name,
            QuestionType questType,
            Guid? documentId,
            string documentName,
            string bookMark,
            IEnumerable<KeyValuePair<bool, double?>> answers) : base(id)
        {
            Num = num;
            Name = name;
            QuestType = questType;
            DocumentId = documentId;
            DocumentName = documentName;
            BookMark = bookMark;

            // These locals share the field names, so the fields must be reached through this. The
            // counters are ushort and are copied into the int fields at the end.
            ushort AnswerCount = 0;
            ushort SelectedCount = 0;
            ushort CorrectedCount = 0;
            ushort CorrectCount = 0;

            // Each pair is (is correct, chosen value). A value of exactly 1 counts as selected;
            // null or anything else does not. For (true,1), (true,0), (false,1), (false,null) the
            // result is AnswerCount 4, SelectedCount 2 and CorrectedCount 1.
            foreach (var answer in answers)
            {
                if (answer.Key)
                {
                    CorrectCount++;
                    if (answer.Value == 1)
                    {
                        CorrectedCount++;
                        SelectedCount++;
                    }
                }
                else if (answer.Value == 1)
                    SelectedCount++;

                AnswerCount++;
            }

            this.AnswerCount = AnswerCount;
            this.SelectedCount = SelectedCount;
            this.CorrectedCount = CorrectedCount;
        }
    }


}
