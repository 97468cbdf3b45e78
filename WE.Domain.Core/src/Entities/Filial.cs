using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Филиал.
    /// </summary>
    public sealed class Filial : ReferenceEntity, IParent, IGlobalKey<string>
    {
        /// <summary>
        /// Глобальный идентификатор.
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>
        /// Идентификатор родительского филиала.
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Город.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// IP-адрес для доступа к сообщениям при проведении контрольной проверки.
        /// </summary>
        public string IPAccessToTesting { get; set; }

        /// <summary>
        /// Признак принадлежности к текущей инсталляции системы.
        /// </summary>
        public bool IsCurrent { get; set; }

        /// <summary>
        /// Пользователи (сотрудники).
        /// </summary>
        public ICollection<User> Users { get; set; } = new List<User>();

        /// <summary>
        /// Должности.
        /// </summary>
        public ICollection<Post> Posts { get; set; } = new List<Post>();

        /// <summary>
        /// Подразделения филиала (учреждения).
        /// </summary>
        public ICollection<Department> Departments { get; set; } = new List<Department>();

        /// <summary>
        /// Системные оповещения пользователей.
        /// </summary>
        public ICollection<UserAlert> UserAlerts { get; set; } = new List<UserAlert>();

        /// <summary>
        /// Разделы проработки документов.
        /// </summary>
        public ICollection<Section> Sections { get; set; } = new List<Section>();

        /// <summary>
        /// Вопросы на проработку.
        /// </summary>
        public ICollection<Question> Questions { get; set; } = new List<Question>();

        /// <summary>
        /// Учебные программы.
        /// </summary>
        public ICollection<Program> Programs { get; set; } = new List<Program>();

        /// <summary>
        /// Модули обучения.
        /// </summary>
        public ICollection<Module> Modules { get; set; } = new List<Module>();

        /// <summary>
        /// Настройки.
        /// </summary>
        public ICollection<InteractionSetting> InteractionSettings { get; set; } = new List<InteractionSetting>();

        /// <summary>
        /// Группы.
        /// </summary>
        public ICollection<Group> Groups { get; set; } = new List<Group>();

        /// <summary>
        /// Регламенты проведения мероприятий контроля знаний.
        /// </summary>
        public ICollection<TestingRegulation> TestingRegulations { get; set; }
            = new List<TestingRegulation>();

        /// <summary>
        /// Протоколы прохождения тестирования.
        /// </summary>
        public ICollection<Protocol> Protocols { get; set; } = new List<Protocol>();

        /// <summary>
        /// Задания по техническим средствам обучения с предписанным порядком действий.
        /// </summary>
        public ICollection<SequenceTask> SequenceTasks { get; set; }
            = new List<SequenceTask>();

        /// <summary>
        /// Программируемые задания по техническим средствам обучения.
        /// </summary>
        public ICollection<ProgrammableTask> ProgrammableTasks { get; set; }
            = new List<ProgrammableTask>();

        /// <summary>
        /// Тренажёры.
        /// </summary>
        public ICollection<Training> Trainings { get; set; } = new List<Training>();

        /// <summary>
        /// Инициализирует объект <see cref="Filial"/>.
        /// </summary>
        public Filial()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Filial"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="city">Город.</param>
        /// <param name="parentId">Идентификатор родительского филиала.</param>
        /// <param name="ipAccessToTesting">IP-адрес для доступа к сообщениям при проведении контрольной проверки.</param>
        /// <param name="isCurrent">Признак принадлежности к текущей инсталляции системы.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Filial(
            int? num,
            string name,
            string city,
            Guid? parentId,
            string ipAccessToTesting,
            bool isCurrent,
            string userHasChanged) : base(num, name, userHasChanged)
        {
            // A null ParentId marks a top-level branch. No check is made against a branch being
            // its own parent or against cycles.
            ParentId = parentId;
            City = city;
            // The IP address is stored as a free-form string and is not validated.
            IPAccessToTesting = ipAccessToTesting;
            // IsCurrent is set as given. Nothing in this class stops several branches from being
            // marked current at once.
            IsCurrent = isCurrent;
        }

        /// <summary>
        /// Инициализирует объект <see cref="Filial"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="city">Город.</param>
        /// <param name="parentId">Идентификатор родительского филиала.</param>
        /// <param name="ipAccessToTesting">IP-адрес для доступа к сообщениям при проведении контрольной проверки.</param>
        /// <param name="isCurrent">Признак принадлежности к текущей инсталляции системы.</param>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Filial(
            int? num,
            string name,
            string city,
            Guid? parentId,
            string ipAccessToTesting,
            bool isCurrent,
            string globalId,
            string userHasChanged)
            : this(num, name, city, parentId, ipAccessToTesting, isCurrent, userHasChanged) => GlobalId = globalId;

        /// <summary>
        /// Обновить свойства филиала.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="city">Город.</param>
        /// <param name="parentId">Идентификатор родительского филиала.</param>
        /// <param name="ipAccessToTesting">IP-адрес для доступа к сообщениям при проведении контрольной проверки.</param>
        /// <param name="isCurrent">Признак принадлежности к текущей инсталляции системы.</param>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            int? num,
            string name,
            string city,
            Guid? parentId,
            string ipAccessToTesting,
            bool isCurrent,
            string globalId,
            string userHasChanged)
        {
            // The global id is set first, and the call then goes to the overload without a global
            // id, so both overloads share one path for the common fields.
            GlobalId = globalId;

            // This resolves to the seven-argument Update below, not back to this method, so there
            // is no recursion.
            Update(num, name, city, parentId, ipAccessToTesting, isCurrent, userHasChanged);
        }

        /// <summary>
        /// Обновить свойства филиала.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="city">Город.</param>
        /// <param name="parentId">Идентификатор родительского филиала.</param>
        /// <param name="ipAccessToTesting">IP-адрес для доступа к сообщениям при проведении контрольной проверки.</param>
        /// <param name="isCurrent">Признак принадлежности к текущей инсталляции системы.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            int? num,
            string name,
            string city,
            Guid? parentId,
            string ipAccessToTesting,
            bool isCurrent,
            string userHasChanged)
        {
            // ParentId, City, IP address and IsCurrent are replaced in full. Passing null clears
            // them.
            ParentId = parentId;
            City = city;
            IPAccessToTesting = ipAccessToTesting;
            IsCurrent = isCurrent;

            // The base update sets Num and Name and records the user who made the change.
            Update(num, name, userHasChanged);
        }

        /// <summary>
        /// Обновить свойства филиала.
        /// </summary>
        /// <param name="globalId">Глобальный идентификатор.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void UpdateGlobalId(
            string globalId,
            string userHasChanged)
        {
            // Only the global id changes, as in Department.UpdateGlobalId.
            GlobalId = globalId;

            Update(userHasChanged);
        }
    }
}
