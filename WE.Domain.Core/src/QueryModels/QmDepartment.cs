/*
 * Department query models. QmDepartment passes its id, number, name, filial and change-audit data
 * straight to QmReferenceBranch. QmDepartmentTable adds curator and user counts and a global id
 * for table rows.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmDepartment : QmReferenceBranch
    {
        public QmDepartment(Guid id, int? num, string name, Guid? filialId, string filialName, string userHasChanged,
            DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            
        }
    }

    
    public sealed class QmDepartmentTable : QmDepartment
    {
        public readonly int CuratorCount;

        public readonly int UserCount;
        
        public readonly string GlobalId;

        /// <summary>
        /// globalId sits before the audit arguments in the parameter list, while the counts come
        /// last, so positional callers must follow this order rather than the field order.
        /// </summary>
        public QmDepartmentTable(Guid id, int? num, string name, Guid? filialId, string filialName, string globalId, 
            string userHasChanged, DateTime dateOfChange, int curatorCount, int userCount)
            : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            CuratorCount = curatorCount;
            UserCount = userCount;
            GlobalId = globalId;
        }
    }
}
