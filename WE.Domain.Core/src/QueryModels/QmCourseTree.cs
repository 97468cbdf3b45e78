using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Узел дерева учебного курса: модуль курса (ParentId = null, ComponentType = -1) или учебная
    /// единица модуля (ComponentType - тип единицы).
    /// </summary>
    public sealed class QmCourseTree : QmBase
    {
        public readonly Guid? ParentId;
        public readonly string Name;
        public readonly bool Internal;
        public readonly int ComponentType;
        public readonly bool Owner;

        public QmCourseTree(Guid id, Guid? parentId, string name, bool @internal, int componentType, bool owner) : base(id)
        {
            ParentId = parentId;
            Name = name;
            Internal = @internal;
            ComponentType = componentType;
            Owner = owner;
        }
    }
}
