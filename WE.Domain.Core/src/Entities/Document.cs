using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Нормативно-технический документ.
    /// </summary>
    public sealed class Document : ReferenceEntity, IAsopId<int?>, IDeb, IInternal
    {
        /// <summary>
        /// Идентификатор раздела.
        /// </summary>
        public Guid? SectionId { get; set; }

        /// <summary>
        /// Раздел.
        /// </summary>
        public Section Section { get; set; }

        /// <summary>
        /// Дата введения.
        /// </summary>
        public DateTime? DateOfPublication { get; set; }

        /// <summary>
        /// Дата отмены.
        /// </summary>
        public DateTime? ValidByDate { get; set; }

        /// <summary>
        /// Кем согласован.
        /// </summary>
        public string ApprovedBy { get; set; }

        /// <summary>
        /// Введение.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Признак элемента, внесённого загрузкой справочной информации.
        /// </summary>
        public bool Internal { get; set; }

        /// <summary>
        /// Объём вопросов для проработки.
        /// </summary>
        public int? QuestionsPlan { get; set; }

        /// <summary>
        /// Дата и время перевода вопросов в состояние подготовки.
        /// </summary>
        public DateTime? QuestionsOnUpdating { get; set; }

        /// <summary>
        /// Идентификатор источника во взаимодействующей системе.
        /// </summary>
        public Guid? DebId { get; set; }
        /// <summary>
        /// The name, version and change date of the source in the interacting system go together
        /// with DebId.
        /// </summary>
        public string DebName { get; set; }
        public int? DebVersion { get; set; }
        /// <summary>
        /// This stays null until some external process sets it. Both Update and AcceptDebChanges
        /// reset it to null.
        /// </summary>
        public DateTime? DebDateOfChange { get; set; }

        /// <summary>
        /// Первичный ключ сущности во внешней системе.
        /// </summary>
        public int? AsopId { get; set; }

        /// <summary>
        /// Вопросы на проработку.
        /// </summary>
        public ICollection<Question> Questions { get; set; } = new List<Question>();

        /// <summary>
        /// Файлы документа.
        /// </summary>
        public ICollection<DocumentFile> Files { get; set; } = new List<DocumentFile>();

        /// <summary>
        /// Модули обучения с данным документом.
        /// </summary>
        public ICollection<ModuleDocument> Modules { get; set; }
            = new List<ModuleDocument>();

        /// <summary>
        /// Вопросы проработки документа в модулях обучения.
        /// </summary>
        public ICollection<ModuleQuestion> ModuleQuestions { get; set; } = new List<ModuleQuestion>();

        /// <summary>
        /// Подразделения.
        /// </summary>
        public ICollection<DepartmentDocument> Departments { get; set; } = new List<DepartmentDocument>();

        /// <summary>
        /// Инициализирует объект <see cref="Document"/>.
        /// </summary>
        public Document()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="Document"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="sectionId">Идентификатор раздела.</param>
        /// <param name="dateOfPublication">Дата введения.</param>
        /// <param name="validByDate">Дата отмены.</param>
        /// <param name="approvedBy">Кем согласован.</param>
        /// <param name="note">Введение.</param>
        /// <param name="internal">Признак элемента, внесённого загрузкой справочной информации.</param>
        /// <param name="questionsPlan">Объём вопросов для проработки.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Document(
            int? num,
            string name,
            Guid? sectionId,
            DateTime? dateOfPublication,
            DateTime? validByDate,
            string approvedBy,
            string note,
            bool @internal,
            int? questionsPlan,
            string userHasChanged) : base(num, name, userHasChanged)
        {
            SectionId = sectionId;
            // The date is converted to UTC. A value of DateTimeKind.Unspecified is treated as
            // local time by ToUniversalTime, so it may shift by the server's offset.
            DateOfPublication = dateOfPublication?.ToUniversalTime();
            ValidByDate = validByDate?.ToUniversalTime();
            ApprovedBy = approvedBy;
            Note = note;
            Internal = @internal;
            QuestionsPlan = questionsPlan;
        }

        /// <summary>
        /// Инициализирует объект <see cref="Document"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="sectionId">Идентификатор раздела.</param>
        /// <param name="dateOfPublication">Дата введения.</param>
        /// <param name="validByDate">Дата отмены.</param>
        /// <param name="approvedBy">Кем согласован.</param>
        /// <param name="note">Введение.</param>
        /// <param name="internal">Признак элемента, внесённого загрузкой справочной информации.</param>
        /// <param name="questionsPlan">Объём вопросов для проработки.</param>
        /// <param name="debId">Идентификатор источника во взаимодействующей системе.</param>
        /// <param name="debName">Наименование источника во взаимодействующей системе.</param>
        /// <param name="debVersion">Версия источника во взаимодействующей системе.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public Document(
            int? num,
            string name,
            Guid? sectionId,
            DateTime? dateOfPublication,
            DateTime? validByDate,
            string approvedBy,
            string note,
            bool @internal,
            int? questionsPlan,
            Guid? debId,
            string debName,
            int? debVersion,
            string userHasChanged)
            : this(
                  num,
                  name,
                  sectionId,
                  dateOfPublication,
                  validByDate,
                  approvedBy,
                  note,
                  @internal,
                  questionsPlan,
                  userHasChanged)
        {
            // The Deb fields are set after the chained constructor. DebDateOfChange is not set, so
            // it starts as null.
            DebId = debId;
            DebName = debName;
            DebVersion = debVersion;
        }

        /// <summary>
        /// Обновить свойства документа.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="sectionId">Идентификатор раздела.</param>
        /// <param name="dateOfPublication">Дата введения.</param>
        /// <param name="validByDate">Дата отмены.</param>
        /// <param name="approvedBy">Кем согласован.</param>
        /// <param name="note">Введение.</param>
        /// <param name="internal">Признак элемента, внесённого загрузкой справочной информации.</param>
        /// <param name="questionsPlan">Объём вопросов для проработки.</param>
        /// <param name="questionsOnUpdating">Дата и время перевода вопросов в состояние подготовки.</param>
        /// <param name="debId">Идентификатор источника во взаимодействующей системе.</param>
        /// <param name="debName">Наименование источника во взаимодействующей системе.</param>
        /// <param name="debVersion">Версия источника во взаимодействующей системе.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            int? num,
            string name,
            Guid? sectionId,
            DateTime? dateOfPublication,
            DateTime? validByDate,
            string approvedBy,
            string note,
            bool @internal,
            int? questionsPlan,
            DateTime? questionsOnUpdating,
            Guid? debId,
            string debName,
            int? debVersion,
            string userHasChanged)
        {
            SectionId = sectionId;
            // This uses the same UTC conversion as the constructor, so stored dates stay
            // consistent.
            DateOfPublication = dateOfPublication?.ToUniversalTime();
            ValidByDate = validByDate?.ToUniversalTime();
            ApprovedBy = approvedBy;
            Note = note;
            Internal = @internal;
            QuestionsPlan = questionsPlan;
            // An existing timestamp is not overwritten by a new non-null value. It is only set
            // when it was null, or cleared when null is passed. For example, if it was set
            // yesterday and today's time is passed, yesterday's value is kept.
            if (QuestionsOnUpdating is null || questionsOnUpdating is null)
                QuestionsOnUpdating = questionsOnUpdating?.ToUniversalTime();
            DebId = debId;
            DebName = debName;
            DebVersion = debVersion;
            // A full update counts as accepting the remote state, so the pending remote change
            // date is cleared.
            DebDateOfChange = null;

            // This calls the base update, which sets Num and Name and records the user who made
            // the change.
            Update(num, name, userHasChanged);
        }

        /// <summary>
        /// Обновить свойства документа.
        /// </summary>
        /// <param name="sectionId">Идентификатор раздела.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void Update(
            Guid sectionId,
            string userHasChanged)
        {
            // Only the section changes. This overload takes a non-null Guid, so it cannot clear
            // the section.
            SectionId = sectionId;

            Update(userHasChanged);
        }

        /// <summary>
        /// Принять изменения, полученные из удалённого источника.
        /// <para>
        /// ОБРАТИТЕ ВНИМАНИЕ
        /// Метод является временным решением и будет удалён в последующих версиях ПО.
        /// </para>
        /// </summary>
        /// <param name="userHasChanged">Пользователь, внёсший последние изменения.</param>
        public void AcceptDebChanges(string userHasChanged)
        {
            // Clearing the pending date marks the remote changes as accepted, while the data is
            // left as it is.
            DebDateOfChange = null;

            Update(userHasChanged);
        }

        /// <summary>
        /// Изменить состояние готовности вопросов.
        /// </summary>
        /// <param name="onUpdating">Вопросы в состоянии подготовке.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void QuestionsOnUpdatingChange(bool onUpdating, string userHasChanged)
        {
            // When the requested state already holds, the method returns early. No timestamp is
            // reset and no audit update is made, so a repeated call is a no-op.
            if (QuestionsOnUpdating is null && !onUpdating || QuestionsOnUpdating is not null && onUpdating)
            {
                return;
            }

            // The timestamp is cleared first, then set to now only when the questions are being
            // moved into preparation.
            QuestionsOnUpdating = null;
            if (onUpdating)
            {
                // The time is taken as UTC at the moment of the call, not supplied by the caller.
                QuestionsOnUpdating = DateTime.UtcNow;
            }

            Update(userHasChanged);
        }
    }
}
