/*
 * Records how many times a module is used in courses, together with the module's and the course's
 * filial ids; the module id serves as the base id.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmModuleUseInCourse : QmBase
    {
        public readonly Guid? ModuleFilialId;

        public readonly Guid? CourseFilialId;

        public readonly int UsesCount; 
        
        public QmModuleUseInCourse(Guid moduleId, Guid? moduleFilialId, Guid? courseFilialId, int usesCount) : base(moduleId)
        {
            ModuleFilialId = moduleFilialId;
            CourseFilialId = courseFilialId;
            UsesCount = usesCount;
        }
    }

}
