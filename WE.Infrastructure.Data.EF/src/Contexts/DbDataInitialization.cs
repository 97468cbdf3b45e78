/*
 * Declares the fixed rows that Entity Framework Core keeps as seed data in the model: system
 * settings, two structural units, one administrator account and the notification templates. Seed
 * is an extension on ModelBuilder, so it runs while the model is being built. Each private builder
 * returns a fresh array, and Seed passes it to HasData for one entity type. HasData writes nothing
 * to the database itself: the rows become part of the model, and migrations turn them into insert,
 * update or delete operations against the previous snapshot. The builders share no state. Their
 * only link is the user's FilialId, which reuses the key of one seeded filial.
 */
using Microsoft.EntityFrameworkCore;
using WE.Common.Security;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;

namespace WE.Infrastructure.Data.EF.Contexts;

/// <summary>
/// Класс инициализации данных БД
/// </summary>
internal static class DbDataInitialization
{
    /// <summary>
    /// Заполнение данных БД
    /// </summary>
    /// <param name="builder">Объект построителя модели настроек</param>
    public static void Seed(this ModelBuilder builder)
    {
        //Заполнение данных сущности "Системные настройки ИАС"
        builder.Entity<SystemSetting>().HasData(GetPreconfiguredSystemSettings());

        //Заполнение данных сущности "Структурные единицы"
        builder.Entity<Filial>().HasData(GetPreconfiguredFilials());

        //Заполнение данных сущности "Сотрудники"
        builder.Entity<User>().HasData(GetPreconfiguredUsers());

        //Заполнение данных сущности "Шаблоны уведомлений"
        builder.Entity<AlertTemplate>().HasData(GetPreconfiguredAlertTemplates());
    }

    #region Предустановленные данные

    //Системные настройки
    private static SystemSetting[] GetPreconfiguredSystemSettings()
    {
        // EF Core requires seed entities to carry their key values, so each entry sets Id from a
        // SettingKeys constant. Two entries with the same key make model building throw, so a new
        // setting needs a SettingKeys member not used below. Every value is stored as text in
        // Name, numbers included. For example, the logging entries hold "90", "30", "60", "10",
        // "30" and "1825" as strings, not integers. DateTime.UtcNow is read once per object, so
        // timestamps can differ slightly between rows, and all of them change on every model
        // build.
        return new[]
        {
            new SystemSetting
            {
                // The first entry keeps the version string in Name. Two entries below,
                // DateUpdateContent and Announcement, set no Name, so they are seeded with
                // whatever default SystemSetting gives that property. Giving one of them a value
                // later changes that seeded row rather than adding a new one, because its key
                // stays the same. Changing an Id instead makes migrations treat the row as deleted
                // under the old key and inserted under the new one. Each entry carries the same
                // UserHasChanged text.
                Id = SettingKeys.General.VersionDb,
                Name = "1.0.0",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.SoftwareName,
                Name = "Информационно-управляющая система «Эксперт – Диспетчер»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.SoftwareShortName,
                Name = "ИУС «Эксперт – Диспетчер»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.DateUpdateContent,
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.SystemLogStorage,
                Name = "90",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.InteractionLogStorage,
                Name = "30",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.SessionLogStorage,
                Name = "60",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.TmpFileStorage,
                Name = "10",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.NotificationStorage,
                Name = "30",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.ProtocolStorage,
                Name = "1825",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.Announcement,
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.AnnouncementFont,
                Name = "8pt",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.AnnouncementSpeed,
                Name = "1",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.Logging.RemoveContentStorage,
                Name = "1",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.General.MaximumUploadFileSize,
                Name = "100",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.VerificationQuestion.DeadlineForVerificationQuestion,
                Name = "30",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.VerificationQuestion.RemindAboutNeedVerificationQuestion,
                Name = "30",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            },
            new SystemSetting
            {
                Id = SettingKeys.VerificationQuestion.QuestionOnVerificationAutoReportDay,
                Name = "0",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных"
            }
        };
    }

    //Структурные единицы
    private static Filial[] GetPreconfiguredFilials()
    {
        // Both structural units have Num = 1 and the same City, so neither field tells them apart;
        // only the key does. Only the second unit sets IsCurrent to true, and the first leaves it
        // at the type's default. The seeded user's FilialId is ReferenceKeys.DataArea.Ia, the key
        // of the second entry. Removing that entry, or changing its Id, would leave the user
        // pointing at a key that no seeded filial has. Keys come from constants rather than
        // generation, so they are identical on every model build.
        return new[]
        {
            new Filial
            {
                // Because these keys are constants, other rows and other code can refer to them by
                // name, as the user below does with DataArea.Ia. If DataArea.Root and DataArea.Ia
                // ever held the same value, HasData would reject the second entry as a duplicate
                // key while the model is built. DateOfChange here, as everywhere in this class, is
                // taken from the clock at build time. It therefore differs between builds even
                // when nothing else in the entry changes.
                Id =  ReferenceKeys.DataArea.Root,
                Num = 1,
                Name = "Корневая область данных",
                City = "Новочеркасск",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new Filial
            {
                Id = ReferenceKeys.DataArea.Ia,
                Num = 1,
                Name = "Исполнительный аппарат",
                City= "Новочеркасск",
                IsCurrent = true,
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            }
        };
    }

    //Сотрудники
    private static User[] GetPreconfiguredUsers()
    {
        // A single account is seeded into the structural unit keyed ReferenceKeys.DataArea.Ia,
        // with Roles.Administrator. The Password property receives the output of DES.Encrypt from
        // WE.Common.Security applied to a literal, not the literal itself. Any code that checks a
        // login against this row therefore works with that transformed value, not the plain text.
        // DES.Encrypt runs every time the model is built, as does DateTime.UtcNow for
        // DateOfChange. Num is 1, matching the numbering used on the filial entries.
        return new[]
        {
            new User
            {
                // Guid.NewGuid gives a different key each time the model is built. The key stored
                // in the database is whichever value was generated when the migration that
                // inserted this row was created. Unlike the filials, this user cannot be referred
                // to by a known constant, either from other seed rows or from code. A lookup has
                // to go through another field, such as Login, instead.
                Id = Guid.NewGuid(),
                FilialId = ReferenceKeys.DataArea.Ia,
                Num = 1,
                Name = "Администратор ИА",
                Login = "admin",
                Password = DES.Encrypt("admin"),
                Roles = Roles.Administrator,
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            }
        };
    }

    //Шаблоны уведомлений
    private static AlertTemplate[] GetPreconfiguredAlertTemplates()
    {
        // There is one template per NotificationEvent, grouped by NotificationCategory. They cover
        // add, update and delete for profiles, library sections, documents, document files, test
        // items, the sequence, training and calculation task kinds, training modules, training
        // courses and control regulations. There are also verification and training-program
        // messages. Roles is User for the profile, verification and training-program entries,
        // Tutor for the course add, update and delete entries, and Methodist for all the rest.
        // DefaultTemplate is plain text with '#'-prefixed tokens such as #fio, #filial and
        // #software stored verbatim. No substitution happens here, so token spellings must stay
        // consistent with the code that fills them in.
        return new[]
        {
            new AlertTemplate
            {
                // As with the user, each key comes from Guid.NewGuid, so it changes on every model
                // build. No template can be found by a fixed Id; Category and Event are the
                // constant values that set entries apart, and no Event repeats in this array. To
                // add a template, append another object with its own NewGuid key and an Event not
                // used above. The order of entries in the array does not matter to HasData, since
                // rows are matched by key.
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ProfileUpdate,
                Event = NotificationEvent.ProfileAdd,
                Roles = Roles.User,
                DefaultTemplate = "Уважаемый, #fio! Вы зарегистрированы на портале «#software» структурной единицы «#filial»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ProfileUpdate,
                Event = NotificationEvent.ProfileUpdate,
                Roles = Roles.User,
                DefaultTemplate = "Выполнено обновление учетной записи пользователя #fio структурной единицы «#filial» на портале «#software»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ProfileUpdate,
                Event = NotificationEvent.ProfileDelete,
                Roles = Roles.User,
                DefaultTemplate = "Выполнено удаление учетной записи пользователя #fio структурной единицы «#filial» на портале «#software»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SectionUpdate,
                Event = NotificationEvent.SectionAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SectionUpdate,
                Event = NotificationEvent.SectionUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SectionUpdate,
                Event = NotificationEvent.SectionDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentUpdate,
                Event = NotificationEvent.DocumentAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление документа «#document» в раздел электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentUpdate,
                Event = NotificationEvent.DocumentUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление документа «#document» в разделе электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentUpdate,
                Event = NotificationEvent.DocumentDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentFileUpdate,
                Event = NotificationEvent.DocumentFileAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление файла «#file» к документу «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentFileUpdate,
                Event = NotificationEvent.DocumentFileUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление файла «#file» документа «#document» в разделе электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.DocumentFileUpdate,
                Event = NotificationEvent.DocumentFileDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление файла «#file» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.QuestionUpdate,
                Event = NotificationEvent.QuestionAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление тестового задания «#testitem» к документу «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.QuestionUpdate,
                Event = NotificationEvent.QuestionUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление тестового задания «#testitem» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.QuestionUpdate,
                Event = NotificationEvent.QuestionDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление тестового задания «#testitem» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.QuestionUpdate,
                Event = NotificationEvent.QuestionVerification,
                Roles = Roles.User,
                DefaultTemplate = "В связи с обновлением документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» просьба выполнить актуализацию тестовых заданий",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SequenceTaskUpdate,
                Event = NotificationEvent.SequenceTaskAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SequenceTaskUpdate,
                Event = NotificationEvent.SequenceTaskUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.SequenceTaskUpdate,
                Event = NotificationEvent.SequenceTaskDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingTaskUpdate,
                Event = NotificationEvent.TrainingTaskAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingTaskUpdate,
                Event = NotificationEvent.TrainingTaskUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingTaskUpdate,
                Event = NotificationEvent.TrainingTaskDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.CalculationTaskUpdate,
                Event = NotificationEvent.CalculationTaskAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.CalculationTaskUpdate,
                Event = NotificationEvent.CalculationTaskUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.CalculationTaskUpdate,
                Event = NotificationEvent.CalculationTaskDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingModuleUpdate,
                Event = NotificationEvent.TrainingModuleAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingModuleUpdate,
                Event = NotificationEvent.TrainingModuleUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingModuleUpdate,
                Event = NotificationEvent.TrainingModuleDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingCourseUpdate,
                Event = NotificationEvent.TrainingCourseAdd,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено добавление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingCourseUpdate,
                Event = NotificationEvent.TrainingCourseUpdate,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено обновление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingCourseUpdate,
                Event = NotificationEvent.TrainingCourseDelete,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено удаление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingCourseUpdate,
                Event = NotificationEvent.CourseQuestionVerification,
                Roles = Roles.User,
                DefaultTemplate = "В связи с обновлением учебного курса «#course» структурной единицы «#filial» просьба выполнить актуализацию тестовых заданий",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulationUpdate,
                Event = NotificationEvent.ControlRegulationAdd,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulationUpdate,
                Event = NotificationEvent.ControlRegulationUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulationUpdate,
                Event = NotificationEvent.ControlRegulationDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingProgramUpdate,
                Event = NotificationEvent.ClassStartNotifications,
                Roles = Roles.User,
                DefaultTemplate = "Вы являетесь участником программы аттестации «#program» на портале «#software» структурной единицы «#filial». Сроки обучения: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingProgramUpdate,
                Event = NotificationEvent.CompletionTrainingTime,
                Roles = Roles.User,
                DefaultTemplate = "Внимание! Сроки обучения по программе аттестации «#program» на портале «#software» структурной единицы «#filial» подходят к завершению: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingProgramUpdate,
                Event = NotificationEvent.InclusionTrainingProgram,
                Roles = Roles.User,
                DefaultTemplate = "Вы включены в программу аттестации «#program» на портале «#software» структурной единицы «#filial» тьютором «#fio». Сроки обучения: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TrainingProgramUpdate,
                Event = NotificationEvent.ExclusionTrainingProgram,
                Roles = Roles.User,
                DefaultTemplate = "Вы исключены из программы аттестации «#program» на портале «#software» структурной единицы «#filial» тьютором «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            }
        };
    }

    #endregion
}
