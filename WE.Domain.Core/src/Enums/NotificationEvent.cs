using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// События в системе, каждое из которых может породить системное сообщение
    /// </summary>
    public enum NotificationEvent
    {
        /// <summary>
        /// Ничего неизвестное
        /// </summary>
        [Description("")]
        None = 0,

        /// <summary>
        /// Регистрация пользователя
        /// </summary>
        [Description("Регистрация пользователя")]
        ProfileAdd,

        /// <summary>
        /// Обновление учетной записи пользователя
        /// </summary>
        [Description("Обновление учетной записи пользователя")]
        ProfileUpdate,

        /// <summary>
        /// Удаление учетной записи пользователя
        /// </summary>
        [Description("Удаление учетной записи пользователя")]
        ProfileDelete,

        /// <summary>
        /// Создание раздела электронной библиотеки
        /// </summary>
        [Description("Создание раздела электронной библиотеки")]
        SectionAdd,

        /// <summary>
        /// Обновление раздела электронной библиотеки
        /// </summary>
        [Description("Обновление раздела электронной библиотеки")]
        SectionUpdate,

        /// <summary>
        /// Удаление раздела электронной библиотеки
        /// </summary>
        [Description("Удаление раздела электронной библиотеки")]
        SectionDelete,

        /// <summary>
        /// Создание документа электронной библиотеки
        /// </summary>
        [Description("Создание документа электронной библиотеки")]
        DocumentAdd,

        /// <summary>
        /// Обновление документа электронной библиотеки
        /// </summary>
        [Description("Обновление документа электронной библиотеки")]
        DocumentUpdate,

        /// <summary>
        /// Удаление документа электронной библиотеки
        /// </summary>
        [Description("Удаление документа электронной библиотеки")]
        DocumentDelete,

        /// <summary>
        /// Обновление документа в ИУС "ДЭБ"
        /// </summary>
        [Description("Обновление документа в ИУС «ДЭБ»")]
        DocumentDebUpdate,

        /// <summary>
        /// Добавление файла документа электронной библиотеки
        /// </summary>
        [Description("Добавление файла документа электронной библиотеки")]
        DocumentFileAdd,

        /// <summary>
        /// Обновление файла документа электронной библиотеки
        /// </summary>
        [Description("Обновление файла документа электронной библиотеки")]
        DocumentFileUpdate,

        /// <summary>
        /// Удаление файла документа электронной библиотеки
        /// </summary>
        [Description("Удаление файла документа электронной библиотеки")]
        DocumentFileDelete,

        /// <summary>
        /// Создание тестового задания
        /// </summary>
        [Description("Создание тестового задания")]
        QuestionAdd,

        /// <summary>
        /// Обновление тестового задания
        /// </summary>
        [Description("Обновление тестового задания")]
        QuestionUpdate,

        /// <summary>
        /// Удаление тестового задания
        /// </summary>
        [Description("Удаление тестового задания")]
        QuestionDelete,

        /// <summary>
        /// Верификация тестовых заданий
        /// </summary>
        [Description("Актуализация тестовых заданий")]
        QuestionVerification,

        /// <summary>
        /// Создание задания типа "Последовательность"
        /// </summary>
        [Description("Создание задания типа «Последовательность»")]
        SequenceTaskAdd,

        /// <summary>
        /// Обновление задания типа "Последовательность"
        /// </summary>
        [Description("Обновление задания типа «Последовательность»")]
        SequenceTaskUpdate,

        /// <summary>
        /// Удаление задания типа "Последовательность"
        /// </summary>
        [Description("Удаление задания типа «Последовательность»")]
        SequenceTaskDelete,

        /// <summary>
        /// Создание задания типа "Тренировка"
        /// </summary>
        [Description("Создание задания типа «Тренировка»")]
        TrainingTaskAdd,

        /// <summary>
        /// Обновление задания типа "Тренировка"
        /// </summary>
        [Description("Обновление задания типа «Тренировка»")]
        TrainingTaskUpdate,

        /// <summary>
        /// Удаление задания типа "Тренировка"
        /// </summary>
        [Description("Удаление задания типа «Тренировка»")]
        TrainingTaskDelete,

        /// <summary>
        /// Создание задания типа "Расчёт"
        /// </summary>
        [Description("Создание задания типа «Расчёт»")]
        CalculationTaskAdd,

        /// <summary>
        /// Обновление задания типа "Расчёт"
        /// </summary>
        [Description("Обновление задания типа «Расчёт»")]
        CalculationTaskUpdate,

        /// <summary>
        /// Удаление задания типа "Расчёт"
        /// </summary>
        [Description("Удаление задания типа «Расчёт»")]
        CalculationTaskDelete,

        /// <summary>
        /// Создание учебного модуля
        /// </summary>
        [Description("Создание учебного модуля")]
        TrainingModuleAdd,

        /// <summary>
        /// Обновление учебного модуля
        /// </summary>
        [Description("Обновление учебного модуля")]
        TrainingModuleUpdate,

        /// <summary>
        /// Удаление учебного модуля
        /// </summary>
        [Description("Удаление учебного модуля")]
        TrainingModuleDelete,

        /// <summary>
        /// Создание учебной программы
        /// </summary>
        [Description("Создание учебного курса")]
        TrainingCourseAdd,

        /// <summary>
        /// Обновление учебной программы
        /// </summary>
        [Description("Обновление учебного курса")]
        TrainingCourseUpdate,

        /// <summary>
        /// Удаление учебной программы
        /// </summary>
        [Description("Удаление учебного курса")]
        TrainingCourseDelete,

        /// <summary>
        /// Верификация тестовых заданий по учебной программе
        /// </summary>
        [Description("Проверка тестовых заданий учебного курса")]
        CourseQuestionVerification,

        /// <summary>
        /// Создание регламента контроля знаний
        /// </summary>
        [Description("Создание регламента контроля")]
        ControlRegulationAdd,

        /// <summary>
        /// Обновление регламента контроля знаний
        /// </summary>
        [Description("Обновление регламента контроля")]
        ControlRegulationUpdate,

        /// <summary>
        /// Удаление регламента контроля знаний
        /// </summary>
        [Description("Удаление регламента контроля")]
        ControlRegulationDelete,

        /// <summary>
        /// Уведомления о приближении окончания процесса обучения
        /// </summary>
        [Description("Оповещения о начале занятий")]
        ClassStartNotifications,

        /// <summary>
        /// Напоминание для слушателя об истечении срока предзачётных сессий обучения
        /// </summary>
        [Description("Завершение сроков обучения")]
        CompletionTrainingTime,

        /// <summary>
        /// Включение в программу обучения
        /// </summary>
        [Description("Включение в программу аттестации")]
        InclusionTrainingProgram,

        /// <summary>
        /// Исключение из программы обучения
        /// </summary>
        [Description("Исключение из программы аттестации")]
        ExclusionTrainingProgram
    }
}
