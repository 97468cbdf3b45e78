/*
 * Post query models. QmPost passes everything to QmReferenceBranch, and QmPostTable adds a user
 * count and a global id.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmPost: QmReferenceBranch
    {
        public QmPost(Guid id, int? num, string name, Guid? filialId, string filialName, string userHasChanged,
            DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
        }
    }

    
    public sealed class QmPostTable : QmPost
    {
        public readonly int UserCount;
		
		public readonly string GlobalId;

        /// <summary>
        /// userCount sits between userHasChanged and dateOfChange, and globalId comes last, so
        /// positional callers must follow this order.
        /// </summary>
        public QmPostTable(Guid id, int? num, string name, Guid? filialId, string filialName, string userHasChanged, int userCount,
            DateTime dateOfChange, string globalId) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            UserCount = userCount;
			GlobalId = globalId;
        }
    }
}
