using System;
using System.Text.Json.Serialization;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// Модель запроса для пользователя в табличном представлении.
    /// </summary>
    public class QmUserProfile : QmReferenceBranch
    {
        /// <summary>
        /// Глобальный идентификатор.
        /// </summary>
        public readonly string GlobalId;

        /// <summary>
        /// Логин.
        /// </summary>
        public readonly string Login;

        /// <summary>
        /// Пароль.
        /// </summary>
        public readonly byte[] Password;

        /// <summary>
        /// Адрес электронной почты.
        /// </summary>
        public readonly string Email;

        /// <summary>
        /// Идентификатор подразделения.
        /// </summary>
        public readonly Guid? DepartmentId;

        /// <summary>
        /// Идентификатор должности.
        /// </summary>
        public readonly Guid? PostId;

        /// <summary>
        /// Роли.
        /// </summary>
        public readonly Roles Roles;

        /// <summary>
        /// Является куратором подразделения.
        /// </summary>
        [JsonPropertyName("curator")]
        public readonly bool DepartmentCurator;

        /// <summary>
        /// Наименование подразделения.
        /// </summary>
        [JsonPropertyName("department")]
        public readonly string DepartmentName;

        /// <summary>
        /// Наименование должности.
        /// </summary>
        [JsonPropertyName("post")]
        public readonly string PostName;

        /// <summary>
        /// Билет.
        /// </summary>
        public readonly byte[] Ticket;

        /// <summary>
        /// Наименование для отображения.
        /// </summary>
        public string ProfileName => $"{Name} ({Login})";

        /// <summary>
        /// Инициализирует объект <see cref="QmUserProfile"/>.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="fio">Расшифровка.</param>
        /// <param name="login">Логин.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="email">Адрес электронной почты.</param>
        /// <param name="filialId">Идентификатор филиала.</param>
        /// <param name="filialName">Наименование филиала.</param>
        /// <param name="departmentId">Идентификатор подразделения.</param>
        /// <param name="departmentName">Наименование подразделения.</param>
        /// <param name="departmentCurator">Является куратором подразделения.</param>
        /// <param name="postId">Идентификатор должности.</param>
        /// <param name="postName">Наименование должности.</param>
        /// <param name="roles">Роли.</param>
        /// <param name="ticket">Билет.</param>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        /// <param name="dateOfChange">Дата и время внесения последних изменений.</param>
        public QmUserProfile(
            Guid id,
            int? num,
            string fio,
            string login,
            byte[] password,
            string email,
            Guid? filialId,
            string filialName,
            Guid? departmentId,
            string departmentName,
            bool departmentCurator,
            Guid? postId,
            string postName,
            Roles roles,
            byte[] ticket,
            string globalId,
            string userHasChanged,
            DateTime dateOfChange)
            : base(id, num, fio, filialId, filialName, userHasChanged, dateOfChange)
        {
            // Login and the fields below are assigned only after the base chain has set Id, Num,
            // Name (from fio), the filial fields and the change audit.
            Login = login;
            Password = password;
            // Email, DepartmentId and PostId are stored without checks. A null department or post
            // id is kept as null.
            Email = email;
            DepartmentId = departmentId;
            // DepartmentName, DepartmentCurator and PostName carry JsonPropertyName attributes.
            // They serialize as "department", "curator" and "post", so renaming the C# members
            // does not change the JSON, but changing the attribute strings does.
            DepartmentName = departmentName;
            DepartmentCurator = departmentCurator;
            PostId = postId;
            PostName = postName;
            Roles = roles;
            // Ticket and Password share their arrays with the caller.
            Ticket = ticket;
            // ProfileName is declared separately here, with the same "Name (Login)" form as
            // QmUserName, because this class does not inherit from QmUserName.
            GlobalId = globalId;
        }
    }
}
