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
        return new[]
        {
            new SystemSetting
            {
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
        return new[]
        {
            new Filial
            {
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
        return new[]
        {
            new User
            {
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
        return new[]
        {
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Users,
                Event = NotificationEvent.UserCreate,
                Roles = Roles.None,
                DefaultTemplate = "Уважаемый, #fio! Вы зарегистрированы на портале «#software» структурной единицы «#filial»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Users,
                Event = NotificationEvent.UserUpdate,
                Roles = Roles.None,
                DefaultTemplate = "Выполнено обновление учетной записи пользователя #fio структурной единицы «#filial» на портале «#software»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Users,
                Event = NotificationEvent.UserDelete,
                Roles = Roles.None,
                DefaultTemplate = "Выполнено удаление учетной записи пользователя #fio структурной единицы «#filial» на портале «#software»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ElectronLibrary,
                Event = NotificationEvent.SectionCreate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ElectronLibrary,
                Event = NotificationEvent.SectionUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ElectronLibrary,
                Event = NotificationEvent.SectionDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление раздела электронной библиотеки «#section» в структурной единице «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Documents,
                Event = NotificationEvent.DocumentCreate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление документа «#document» в раздел электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Documents,
                Event = NotificationEvent.DocumentUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление документа «#document» в разделе электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Documents,
                Event = NotificationEvent.DocumentDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Files,
                Event = NotificationEvent.FileCreate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено добавление файла «#file» к документу «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Files,
                Event = NotificationEvent.FileUpdate,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено обновление файла «#file» документа «#document» в разделе электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Files,
                Event = NotificationEvent.FileDelete,
                Roles = Roles.Methodist,
                DefaultTemplate = "Выполнено удаление файла «#file» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TestItems,
                Event = NotificationEvent.TestItemCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление тестового задания «#testitem» к документу «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TestItems,
                Event = NotificationEvent.TestItemUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление тестового задания «#testitem» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TestItems,
                Event = NotificationEvent.TestItemDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление тестового задания «#testitem» документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.TestItems,
                Event = NotificationEvent.TestItemsActualization,
                Roles = Roles.None,
                DefaultTemplate = "В связи с обновлением документа «#document» раздела электронной библиотеки «#section» структурной единицы «#filial» просьба выполнить актуализацию тестовых заданий",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksSequenceCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksSequenceUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksSequenceDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление задания типа «Последовательность» «#sequencetask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksTrainingCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksTrainingUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksTrainingDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление задания типа «Тренировка» «#training» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksCalculationCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksCalculationUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Tasks,
                Event = NotificationEvent.TasksCalculationDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление задания типа «Расчёт» «#calculationtask» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Modules,
                Event = NotificationEvent.ModuleCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Modules,
                Event = NotificationEvent.ModuleUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Modules,
                Event = NotificationEvent.ModuleDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление учебного модуля «#module» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Courses,
                Event = NotificationEvent.CourseCreate,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено добавление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Courses,
                Event = NotificationEvent.CourseUpdate,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено обновление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Courses,
                Event = NotificationEvent.CourseDelete,
                Roles = Roles.Tutor,
                DefaultTemplate = "Выполнено удаление учебного курса «#course» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Courses,
                Event = NotificationEvent.CourseTestItemsActualization,
                Roles = Roles.None,
                DefaultTemplate = "В связи с обновлением учебного курса «#course» структурной единицы «#filial» просьба выполнить актуализацию тестовых заданий",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulations,
                Event = NotificationEvent.ControlRegulationCreate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено добавление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulations,
                Event = NotificationEvent.ControlRegulationUpdate,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено обновление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.ControlRegulations,
                Event = NotificationEvent.ControlRegulationDelete,
                Roles = Roles.Expert,
                DefaultTemplate = "Выполнено удаление регламента контроля «#controlregulation» структурной единицы «#filial» методистом «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Certification,
                Event = NotificationEvent.Certification,
                Roles = Roles.None,
                DefaultTemplate = "Вы являетесь участником программы аттестации «#program» на портале «#software» структурной единицы «#filial». Сроки обучения: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Certification,
                Event = NotificationEvent.CertificationComplete,
                Roles = Roles.None,
                DefaultTemplate = "Внимание! Сроки обучения по программе аттестации «#program» на портале «#software» структурной единицы «#filial» подходят к завершению: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Certification,
                Event = NotificationEvent.CertificationInclude,
                Roles = Roles.None,
                DefaultTemplate = "Вы включены в программу аттестации «#program» на портале «#software» структурной единицы «#filial» тьютором «#fio». Сроки обучения: «#startdate» - «#enddate». Представители группы: «#represents»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            },
            new AlertTemplate
            {
                Id = Guid.NewGuid(),
                Category = NotificationCategory.Certification,
                Event = NotificationEvent.CertificationExclude,
                Roles = Roles.None,
                DefaultTemplate = "Вы исключены из программы аттестации «#program» на портале «#software» структурной единицы «#filial» тьютором «#fio»",
                DateOfChange = DateTime.UtcNow,
                UserHasChanged = "Инициализация базы данных",
            }
        };
    }

    #endregion
}
