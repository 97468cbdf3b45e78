/*
 * Report row for a document showing its question count and the modules that use it; each module
 * row flattens its list of program names into one string at construction.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmDocumentUsedInModulesReport : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        public readonly int QuestionCount;
        public readonly IReadOnlyList<QmDocumentModule> Modules;

        public QmDocumentUsedInModulesReport(Guid id, int? num, string name, int questionCount,
            IReadOnlyList<QmDocumentModule> modules) : base(id)
        {
            Modules = modules;
            Name = name;
            Num = num;
            QuestionCount = questionCount;
        }

        public class QmDocumentModule
        {
            public readonly int? Num;
            public readonly string Name;
            public readonly int QuestionCount;
            public readonly string Programs;

            public QmDocumentModule(int? num, string name, int questionCount, IReadOnlyList<string> programs)
            {
                Num = num;
                Name = name;
                QuestionCount = questionCount;
                // Joins the names with ", ": for programs ["A", "B"] Programs is "A, B". An empty
                // list gives an empty string, and a null list makes string.Join throw
                // ArgumentNullException.
                Programs = string.Join(", ", programs);
            }
        }
    }
}
