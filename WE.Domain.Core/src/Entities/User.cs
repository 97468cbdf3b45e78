using System;
using System.Collections.Generic;

using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Пользователь системы
    /// </summary>
    public sealed class User
        : DataAreaEntity
        , IGlobalKey<string>
    {
        /// <summary>
        /// Идентификатор УЗ во внешней системе аутентификации
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>
        /// Логин
        /// </summary>
        /// <remarks>Уникальное поле</remarks>
        public string Login { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public byte[] Password { get; set; }

        /// <summary>
        /// Эл.почта
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Роль пользователя
        /// </summary>
        public Roles Roles { get; set; }

        /// <summary>
        /// Уникальный идентификатор записи в секции сотрудников ИУС "ДЭБ" таблице Departments
        /// </summary>
        public Guid? DepartmentId { get; set; }

        /// <summary>
        /// Сотрудник ЦА?
        /// </summary>
        public Department Department { get; set; }

        /// <summary>
        /// Куратор от ЦА?
        /// </summary>
        public bool DepartmentCurator { get; set; }

        /// <summary>
        /// Уникальный идентификатор записи в секции сотрудников ИУС "ДЭБ" таблице Posts
        /// </summary>
        public Guid? PostId { get; set; }

        /// <summary>
        /// Должность сотрудника в ЦА
        /// </summary>
        public Post Post { get; set; }

        /// <summary>
        /// Ссылка на текущий билет контроля
        /// </summary>
        public string TicketKey { get; set; }

        /// <summary>
        /// ткст билет контроля в JSON формате со всеми полями, кроме массива с отметками о ходе выполнения
        /// </summary>
        public byte[] Ticket { get; set; }

        /// <summary>
        /// Скопление записей с оповещениями других пользователей
        /// </summary>
        public ICollection<UserAlert> Alerts { get; set; } = new List<UserAlert>();

        /// <summary>
        /// Скопление записей о подписках пользователя на определённые уведомления
        /// </summary>
        public ICollection<UserSubscription> Subscriptions { get; set; } = new List<UserSubscription>();

        /// <summary>
        /// статистика по оценкам пользователя
        /// </summary>
        public ICollection<GradeStatistic> GradeStatistics { get; set; } = new List<GradeStatistic>();

        /// <summary>
        /// Список учебных групп пользователя
        /// </summary>
        public ICollection<GroupMember> Groups { get; set; } = new List<GroupMember>();

        /// <summary>
        /// Создаёт экземпляр класса пользователя
        /// </summary>
        public User()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса пользователя
        /// </summary>
        public User(int? num, string fio, string login, byte[] password, string email, Roles roles, Guid? filialId, Guid? departmentId, bool departmentCurator, Guid? postId, string userHasChanged) : base(num, fio, filialId, userHasChanged)
        {
            // The base constructor chain has already set Id, DateOfChange, Name, Num, FilialId and
            // UserHasChanged by the time these assignments run. GlobalId stays null, and so do the
            // ticket fields.
            Login = login;
            Password = password;
            Email = email;
            Roles = roles;
            DepartmentId = departmentId;
            DepartmentCurator = departmentCurator;
            PostId = postId;
        }

        /// <summary>
        /// Создаёт экземпляр класса пользователя
        /// </summary>
        public User(Guid id, int? num, string fio, string login, byte[] password, string email, Roles roles, Guid? filialId, Guid? departmentId, bool departmentCurator, Guid? postId, string userHasChanged) : this(num, fio, login, password, email, roles, filialId, departmentId, departmentCurator, postId, userHasChanged)
        {
            // This replaces the Guid that BaseEntity generated, so a caller can rebuild a user
            // with a known key. The assignment must come after the chained constructor, which
            // would otherwise overwrite it.
            Id = id;
        }
        /// <summary>
        /// Создаёт экземпляр класса пользователя
        /// </summary>
        public User(Guid id, int? num, string fio, string login, byte[] password, string email, Roles roles, Guid? filialId, Guid? departmentId, bool departmentCurator, Guid? postId, string globalId, string userHasChanged) : this(num, fio, login, password, email, roles, filialId, departmentId, departmentCurator, postId, userHasChanged)
        {
            // This sets the same fields as the overload above and also stores GlobalId, which that
            // overload leaves null.
            Id = id;
            GlobalId = globalId;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="num">Внутренний числовой номер пользователя</param>
        /// <param name="fio">Фамилия Имя Отчество</param>
        /// <param name="login">Логин</param>
        /// <param name="password">Пароль</param>
        /// <param name="email">Эл.почта</param>
        /// <param name="roles">Роль пользователя</param>
        /// <param name="filialId">Филиал</param>
        /// <param name="departmentId">Уникальный идентификатор записи автономного филиала в "Службах каталогов"</param>
        /// <param name="departmentCurator">Куратор автономного филиала</param>
        /// <param name="postId">Должность сотрудника ЦА</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(int? num, string fio, string login, byte[] password, string email, Roles roles, Guid? filialId, Guid? departmentId, bool departmentCurator, Guid? postId, string userHasChanged)
        {
            // Full update. It overwrites every field, including nullable links. Passing null for
            // departmentId or postId removes the link instead of keeping the old value.
            Login = login;
            Password = password;
            Email = email;
            Roles = roles;
            DepartmentId = departmentId;
            DepartmentCurator = departmentCurator;
            PostId = postId;
            // Every call to this overload discards the stored ticket and its key, even if roles
            // and department did not change.
            DeleteTicket();
            // The base chain runs last. It sets Num, Name and FilialId, then stamps UserHasChanged
            // and DateOfChange, so the timestamp always follows the field writes.
            Update(num, fio, filialId, userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="fio">Фамилия Имя Отчество</param>
        /// <param name="password">Пароль</param>
        /// <param name="email">Эл.почта</param>
        /// <param name="departmentId">Уникальный идентификатор записи автономного филиала в "Службах каталогов"</param>
        /// <param name="postId">Должность сотрудника ЦА</param>
        /// <param name="globalId">Идентификатор УЗ во внешней системе аутентификации</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string fio, byte[] password, string email, Guid? departmentId, Guid? postId, string globalId, string userHasChanged)
        {
            // GlobalId is set here because the delegated overload does not touch it.
            GlobalId = globalId;
            Update(fio, password, email, departmentId, postId, userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="fio">Фамилия Имя Отчество</param>
        /// <param name="password">Пароль</param>
        /// <param name="email">Эл.почта</param>
        /// <param name="departmentId">Уникальный идентификатор записи автономного филиала в "Службах каталогов"</param>
        /// <param name="postId">Должность сотрудника ЦА</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string fio, byte[] password, string email, Guid? departmentId, Guid? postId, string userHasChanged)
        {
            // This overload changes profile data only. Roles, Login, DepartmentCurator, FilialId,
            // Num and the ticket are left as they were.
            Name = fio;
            Password = password;
            Email = email;
            DepartmentId = departmentId;
            PostId = postId;
            Update(userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="roles">Роль пользователя</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(Roles roles, string userHasChanged)
        {
            // A role change always clears the ticket as well. Callers that must keep the ticket
            // cannot use this overload.
            Roles = roles;
            DeleteTicket();
            Update(userHasChanged);
        }

        /// <summary>
        /// Обновляет свойства GlobalId
        /// </summary>
        /// <param name="globalId">Идентификатор УЗ во внешней системе аутентификации</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void UpdateGlobalId(string globalId, string userHasChanged)
        {
            // Only GlobalId and the change stamp are updated. The ticket is kept.
            GlobalId = globalId;
            Update(userHasChanged);
        }

        /// <summary>
        /// Обнуляет ссылку на билет поьзователя 
        /// </summary>
        public void DeleteTicket(string userHasChanged)
        {
            // This clears the ticket and also records who made the change and when.
            DeleteTicket();
            Update(userHasChanged);
        }

        /// <summary>
        /// This clears both ticket fields together, so TicketKey never outlives Ticket. Unlike the
        /// overload above, it does not touch UserHasChanged or DateOfChange.
        /// </summary>
        public void DeleteTicket()
        {
            Ticket = null;
            TicketKey = null;
        }
    }
}
