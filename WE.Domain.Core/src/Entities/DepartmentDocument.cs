using System;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Вариант документа, принятый в рамках подразделения.
    /// </summary>
    public sealed class DepartmentDocument : ChangedByEntity
    {
        /// <summary>
        /// Идентификатор подразделения.
        /// </summary>
        public Guid DepartmentId { get; set; }

        /// <summary>
        /// Подразделение.
        /// </summary>
        public Department Department { get; set; }

        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Документ.
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="DepartmentDocument"/>.
        /// </summary>
        public DepartmentDocument()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="DepartmentDocument"/>.
        /// </summary>
        /// <param name="documentId">Идентификатор документа.</param>
        /// <param name="departmentId">Идентификатор подразделения.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public DepartmentDocument(
            Guid documentId,
            Guid departmentId,
            string userHasChanged) : base(userHasChanged)
        {
            // The constructor takes documentId first but assigns DepartmentId first. The order has
            // no effect, but callers must pass the ids in parameter order, because both are Guids
            // and a swap would not be caught at compile time.
            DepartmentId = departmentId;
            DocumentId = documentId;
        }
    }
}
