/*
 * A question as recorded in a protocol, with its answers. The longer constructor chains to the
 * shorter one, which sets every descriptive field and the answer list, and then adds the correct
 * count and Ball. Built through the shorter constructor, Correct and Ball stay 0.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProtocolQuestionExtended : QmBase
    {
        public readonly int? Num;
        
        public readonly string Name;
        
        public readonly QuestionType QuestType;
        
        
        public readonly Guid? DocumentId;
        
        public readonly string DocumentName;
        
        public readonly string BookMark;
        public readonly bool ShowHint;

        public readonly string Extension;

        public readonly int Correct;
        public readonly double Ball;
        public readonly IReadOnlyList<QmProtocolAnswer> Answers;

        /// <summary>
        /// this(...) runs the shorter constructor first; correct and ball sit between extension and
        /// answers in this overload.
        /// </summary>
        public QmProtocolQuestionExtended(Guid id, int? num, string name, QuestionType questType,
            Guid? documentId, string documentName, string bookMark, bool showHint, string extension, int correct, double ball, IReadOnlyList<QmProtocolAnswer> answers)
            : this( id, num,name, questType, documentId,documentName, bookMark,showHint, extension, answers)
        {
            Correct = correct;
            Ball = ball;
        }

        /// <summary>
        /// bookMark comes after documentName here, and the answer list is stored as passed, so it
        /// is shared with the caller.
        /// </summary>
        public QmProtocolQuestionExtended(Guid id, int? num, string name, QuestionType questType,
            Guid? documentId, string documentName, string bookMark, bool showHint, string extension, IReadOnlyList<QmProtocolAnswer> answers)
            : base(id)
        {
            Num = num;
            Name = name;
            QuestType = questType;
            DocumentId = documentId;
            DocumentName = documentName;
            BookMark = bookMark;
            ShowHint = showHint;
            Extension = extension;
            Answers = answers;
        }
    }
}
