/*
 * Represents a category that can sit under a parent category, be marked as internal and hold
 * documents. Update changes the internal flag plus the base number and name. ParentId and the
 * filial given at construction are not changed by Update.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Категория
    /// </summary>
    public sealed class Section : DataAreaEntity, IParent, IInternal, IAsopId<string>
    {
        public Guid? ParentId { get; set; }

        public bool Internal { get; set; }

        public string AsopId { get; set; }

        public ICollection<Document> Documents { get; set; } = new List<Document>();

        public Section()
        {
        }

        public Section(int? num, string name, bool isIternal, Guid? parentId, Guid? filialId, string userHasChanged)
            : base(num, name, filialId, userHasChanged)
        {
            Internal = isIternal;
            ParentId = parentId;
        }

        public void Update(int? num, string name, bool isIternal, string userHasChanged)
        {
            Internal = isIternal;
            
            Update(num, name, userHasChanged);
        }
    }
}
