/*
 * Builds test protocols for users and reports on the testing settings of a program. The read
 * methods load the user profile and the program's testing data from the repository manager. They
 * then turn the program's component types and ticket count into a set of control flags. The two
 * CreateProtocolAsync overloads build a Protocol and its themes, with questions and answers, for
 * either a single module or a whole program. They do this by drawing components through
 * GenerateTest, write the result, and return the protocol id together with its first theme.
 * Failures in most public methods are written to the system log and then rethrown.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services;

internal sealed partial class TestingService : ITestingService
{
    /// <summary>
    /// Gives access to every repository used here, from users, courses and modules to protocols and
    /// the system log.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;

    /// <summary>
    /// Received and null-checked by the constructor, but no method here uses it.
    /// </summary>
    private readonly IReportGenerator _reportGenerator;
    /// <summary>
    /// Received and null-checked by the constructor, but no method here uses it.
    /// </summary>
    private readonly IProtocolStorageInteractionService _protocolStorageInteractionService;

    /// <summary>
    /// Each dependency must be non-null; a null argument raises ArgumentNullException before any
    /// field is usable.
    /// </summary>
    public TestingService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator, IProtocolStorageInteractionService protocolStorageInteractionService)
    {
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
        _protocolStorageInteractionService = protocolStorageInteractionService ?? throw new ArgumentNullException(nameof(protocolStorageInteractionService));
    }

    #region Get Methods

    /// <summary>
    /// Returns null rather than throwing when the user name is blank or no profile matches it. When
    /// programId is absent, the result holds only the user's data with no program section. A
    /// missing course, however, throws. Any exception is logged and rethrown.
    /// </summary>
    public async Task<EntityResponseDto<TestingDataDto>?> GetTestingDataAsync(Guid? programId, int? controlType, string? userName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }
            var user = await _repositoryManager.UserRepository.GetUserProfileAsync(userName);
            if (user == null)
            {
                return null;
            }

            // The DTO starts with the user's identity, branch, department and post; program data
            // is added below only when a program id was supplied.
            TestingDataDto testInfo = new(user.Id, userName, user.Name, user.FilialId, user.FilialName, user.DepartmentId, user.DepartmentName, user.PostId, user.PostName);

            if (programId.HasValue)
            {
                // The same course lookup also feeds GetProgramTestingDataAsync and the program
                // overload of CreateProtocolAsync.
                QmCourseTestingData course = await _repositoryManager.CourseRepository.GetCourseTestingDataAsync(programId.Value);
                if (course == null)
                {
                    throw new Exception("Учебный курс не найден");
                }

                // Only values 0 to 7 are cast to ControlType. Any other value, for example 9 or
                // -1, is ignored, and the type stays as the TestingDataDto constructor left it.
                // That value then drives the branch below.
                if (controlType.HasValue && (controlType.Value >= 0 && controlType.Value <= 7))
                {
                    testInfo.ControlType = (ControlType)controlType.Value;
                }

                // Starts empty, so it is only meaningful after one of the three branches assigns
                // it.
                ControlComponents controlComponent = 0;
                // Introductory control and control before full-time training read the required
                // testing settings, while the examination reads the intermediate attestation
                // settings. Every other type derives its flags from the course content.
                if (testInfo.ControlType == ControlType.Introductory || testInfo.ControlType == ControlType.BeforeFullTimeTraining)
                {
                    controlComponent = course.RequiredTesting;
                }
                else if (testInfo.ControlType == ControlType.Examination)
                {
                    controlComponent = course.IntermediateAttestation;
                }
                else
                {
                    controlComponent = ContentTypesToControlMethods(course.ComponentTypes, course.TicketCount);
                }
                // Stores the course's regulation, timer, retake, branch data and the chosen flags
                // in the DTO.
                testInfo.SetProgramData(course.Id, course.Name, course.TestingRegulationId, course.TestingRegulationName, course.HideRemainingTime, course.NextTesting, course.FilialId, course.FilialName, controlComponent);
            }

            return new EntityResponseDto<TestingDataDto>(testInfo);
        }
        catch (Exception ex)
        {
            // The null returns above bypass this block; only thrown errors reach the log.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, DebugLevel.FATAL, "Получение информации о контроле", ex);
            throw;
        }

    }

    /// <summary>
    /// Unlike GetTestingDataAsync, a missing program id is an error here, not a reason to return
    /// null. The control flags always come from the course content, whatever control type would
    /// later be chosen.
    /// </summary>
    public async Task<EntityResponseDto<CourseTestingDataDto>?> GetProgramTestingDataAsync(Guid? programId)
    {
        try
        {
            if (!programId.HasValue)
            {
                throw new Exception("Не задан код учебного курса");
            }
            QmCourseTestingData course = await _repositoryManager.CourseRepository.GetCourseTestingDataAsync(programId.Value);
            if (course == null)
            {
                throw new Exception("Учебный курс не найден");
            }
            return new EntityResponseDto<CourseTestingDataDto>(new CourseTestingDataDto(course.Id, course.Name, course.TestingRegulationId, course.TestingRegulationName, course.HideRemainingTime, course.NextTesting, course.FilialId, course.FilialName, ContentTypesToControlMethods(course.ComponentTypes, course.TicketCount)));
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, DebugLevel.FATAL, "Получение информации об учебном курсе", ex);
            throw;
        }

    }

    /// <summary>
    /// Builds a flag set by OR-ing one flag per recognised component type. For example, types
    /// Theory and SequenceTask with ticket count 0 give TestTask | SequenceTask. Repeated types
    /// change nothing, because OR-ing the same flag twice has no effect. Types not listed in the
    /// switch add nothing, and an empty list with zero tickets yields 0.
    /// </summary>
    private ControlComponents ContentTypesToControlMethods(IReadOnlyList<ComponentType> componentTypes, int ticketCount)
    {
        try
        {
            ControlComponents result = 0;
            // Any non-zero ticket count sets the Ticket flag regardless of the component
            // types. For example, ticket count 3 with an empty type list yields Ticket alone.
            if (ticketCount != 0)
            {
                result |= ControlComponents.Ticket;
            }

            // The list must not be null, because foreach would throw on it.
            foreach (ComponentType componentType in componentTypes)
            {
                switch (componentType)
                {
                    case ComponentType.Theory:
                        result |= ControlComponents.TestTask;
                        break;
                    case ComponentType.Training:
                        result |= ControlComponents.Training;
                        break;
                    case ComponentType.SequenceTask:
                        result |= ControlComponents.SequenceTask;
                        break;
                    case ComponentType.CalculationTask:
                        result |= ControlComponents.CalculationTask;
                        break;
                }
            }
            return result;
        }
        catch
        {
            throw;
        }

    }
    #endregion
    #region Save methods

    /// <summary>
    /// Builds a special-training protocol for one module of a program. Program, module and user
    /// must all exist, or the method throws. Only the module's own component type decides which
    /// branch draws the content. Unlike the program overload, the protocol and its themes are
    /// written by two separate calls.
    /// </summary>
    public async Task<EntityResponseDto<ProtocolThemeDto>> CreateProtocolAsync(Guid programId, Guid moduleId, string currentUserLogin)
    {
        try
        {
            QmCourseTable? prog = await _repositoryManager.CourseRepository.GetCourseAsync(programId);
            if (prog == null)
            {
                throw new Exception("Учебный курс не найден");
            }
            QmModule? module = await _repositoryManager.ModuleRepository.GetModuleAsync(moduleId);
            if (module == null)
            {
                throw new Exception("Учебный модуль не найден");
            }
            QmUserProfile? user = await _repositoryManager.UserRepository.GetUserProfileAsync(currentUserLogin);
            if (user == null)
            {
                throw new Exception("Пользователь не найден");
            }
            // Themes are collected here instead of in protocol.Themes, and are saved on their own
            // after the protocol.
            List<ProtocolTheme> protocolThemes = new List<ProtocolTheme>();

            // Protocols for a single module use fixed settings: 120 as the duration argument and
            // thresholds of 100, 80 and 70. The ticket count of 0 means the Ticket flag is
            // never set here.
            Protocol protocol = new(DateTime.UtcNow, DateTime.UtcNow, ControlType.SpecialTraining, ContentTypesToControlMethods(new List<ComponentType>() { module.ComponentType }, 0), 0, user.Name, user.Login, user.FilialName, user.DepartmentName, user.PostName, module.Id, prog.Name, ControlType.SpecialTraining.Description(), EvaluationSystem.FourPointSystem, AssessmentType.CreditFail, 120, null, 100, 80, 70, false, false, false, false, module.ShowProtocol, module.SaveMaximumRating, RspControlType.AttestStudy, prog.FilialId, user.ProfileName);
            // A component type with no case here leaves the list empty, which leads to the
            // exception below.
            switch (module.ComponentType)
            {
                case ComponentType.Theory:
                    IReadOnlyList<QmModuleComponentExtended> dcomps = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentTestDataAsync(module.Id);
                    // The module's IncludeInControlAll flag is passed through to GenerateTest,
                    // while the program paths always pass false.
                    List<Guid> dquestionIds = GenerateTest(module.IncludeInControlAll, dcomps);
                    // All drawn questions go into a single theme numbered 1. The questions are
                    // numbered from 1 in the order GetQuestionsExtended yields them.
                    if (dquestionIds.Count > 0)
                    {
                        int num = 1;
                        protocolThemes.Add(new ProtocolTheme(protocol.Id, 1, module.Name, module.ComponentType));
                        foreach (QmQuestionExtended question in _repositoryManager.QuestionRepository.GetQuestionsExtended(dquestionIds))
                        {
                            // Each question keeps its source document, bookmark, attached file,
                            // hint flag and weight, so the protocol does not depend on later edits
                            // to the question.
                            ProtocolQuestion protocolQuestion = new(protocolThemes[0].Id, num++, question.Name, question.QuestType, question.DocumentId, question.DocumentName, question.BookMark, question.FileData, question.Extension, question.ShowHint, question.Weight);
                            foreach (QmAnswer answer in question.Answers)
                            {
                                protocolQuestion.Answers.Add(new ProtocolAnswer(protocolQuestion.Id, answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec));
                            }

                            protocolThemes[0].Questions.Add(protocolQuestion);
                        }
                    }
                    break;
                case ComponentType.Training:
                    IReadOnlyList<QmModuleComponentExtended> tcomps = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingTestDataAsync(module.Id);
                    // Each drawn training option becomes its own theme. Themes are numbered in the
                    // order the repository returns the options, and are not sorted by option
                    // number here.
                    List<Guid> toptionIds = GenerateTest(module.IncludeInControlAll, tcomps);
                    if (toptionIds.Count > 0)
                    {
                        IReadOnlyList<QmTrainingOption> options = await _repositoryManager.TrainingOptionRepository.GetTrainingOptionsAsync(toptionIds);
                        int num = 1;
                        foreach (QmTrainingOption item in options)
                        {
                            protocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{item.TrainingName}. Вариант №{item.Num}", module.ComponentType, item.AllowablePenalty, item.Id));
                        }
                    }
                    break;
                case ComponentType.SequenceTask:
                    IReadOnlyList<QmModuleComponentExtended> scomps = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTaskTestDataAsync(module.Id);
                    // Sequence themes store the option's maximum score as well as its penalty and
                    // id, just as in the program path.
                    List<Guid> soptionIds = GenerateTest(module.IncludeInControlAll, scomps);
                    if (soptionIds.Count > 0)
                    {
                        IReadOnlyList<QmSequenceOption> options = await _repositoryManager.SequenceOptionRepository.GetSequenceOptionsAsync(soptionIds);
                        int num = 1;
                        foreach (QmSequenceOption item in options)
                        {
                            protocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{item.SequenceTaskName}. Вариант №{item.Num}", module.ComponentType, item.AllowablePenalty, item.MaximumScore, item.Id));
                        }
                    }
                    break;
                case ComponentType.CalculationTask:
                    IReadOnlyList<QmModuleComponentExtended> pcomps = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTaskTestDataAsync(module.Id);
                    // Here the options are not sorted by Num, whereas GenerateProgrammableTaskTest
                    // does sort them.
                    List<Guid> poptionIds = GenerateTest(module.IncludeInControlAll, pcomps);
                    if (poptionIds.Count > 0)
                    {
                        IReadOnlyList<QmProgrammableOption> options = await _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionsAsync(poptionIds);
                        int num = 1;
                        foreach (QmProgrammableOption item in options)
                        {
                            protocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{item.ProgrammableTaskName}. Вариант №{item.Num}", module.ComponentType, item.AllowablePenalty, item.Id));
                        }
                    }
                    break;
            }

            // An empty list means either that GenerateTest selected nothing or that the component
            // type had no branch. Either way the protocol is not saved.
            if (protocolThemes.Count == 0)
            {
                throw new Exception("Для модуля не настроен шаблон теста. Обратитесь к методисту направления");
            }

            // The protocol is written first; the themes, which reference protocol.Id, are added in
            // a second call.
            await _repositoryManager.ProtocolRepository.AddAsync(protocol);
            await _repositoryManager.ProtocolThemeRepository.AddAsync(protocolThemes);
            ProtocolThemeDto themeTestingResponse = new(protocol.Id);
            // If no theme is found, the response carries only the protocol id, with no theme id or
            // component type.
            QmProtocolThemeComponentType? theme = await _repositoryManager.ProtocolThemeRepository.GetNextThemeContentTypeAsync(protocol.Id);
            if (theme != null)
            {
                themeTestingResponse.Id = theme.Id;
                themeTestingResponse.ComponentType = theme.ComponentType;
            }

            return new EntityResponseDto<ProtocolThemeDto>(themeTestingResponse);
        }
        catch (Exception ex)
        {
            // The current login goes into the log entry so the failed attempt can be traced to a
            // user.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Services, OperationType.Read, DebugLevel.FATAL, "Ошибка формирования теста по учебному модулю", ex, currentUserLogin);
            throw;
        }
    }

    /// <summary>
    /// Builds a protocol for a whole program using its testing regulation. ProgramId must have a
    /// value, or the null-forgiving access throws InvalidOperationException. Unlike the other
    /// public methods, failures here are not written to the system log.
    /// </summary>
    public async Task<EntityResponseDto<ProtocolThemeDto>> CreateProtocolAsync(TestingDataDto testSelectionDetail, string currentUserLogin)
    {
        QmCourseTestingData? course = await _repositoryManager.CourseRepository.GetCourseTestingDataAsync(testSelectionDetail.ProgramId!.Value);
        if (course == null)
        {
            throw new Exception("Учебный курс не найден");
        }

        QmUserProfile? user = await _repositoryManager.UserRepository.GetUserProfileAsync(testSelectionDetail.Login);
        if (user == null)
        {
            throw new Exception("Пользователь не найден");
        }

        // Time, thresholds and marking rules are taken from the program's testing regulation.
        QmTestingRegulation? regulation = course.TestingRegulationId.HasValue ? await _repositoryManager.TestingRegulationRepository.GetTestingRegulationAsync(course.TestingRegulationId.Value) : null;
        if (regulation == null)
        {
            throw new Exception("Регламент контроля учебного курса не найден");
        }

        Protocol protocol = new(DateTime.UtcNow,
                                DateTime.UtcNow,
                                testSelectionDetail.ControlType,
                                ContentTypesToControlMethods(course.ComponentTypes, course.TicketCount),
                                0,
                                user.Name,
                                user.Login,
                                user.FilialName,
                                user.DepartmentName,
                                user.PostName,
                                course.Id,
                                course.Name,
                                testSelectionDetail.ControlType.Description(),
                                regulation.EvaluationType,
                                regulation.AssessmentType,
                                regulation.TestTime,
                                regulation.Commission,
                                regulation.Excellent,
                                regulation.Good,
                                regulation.Satisfactorily,
                                regulation.BoostFactor,
                                regulation.NotFullAnswer, regulation.FinishIfUnsatisfactory, regulation.SetMaxPoint, false, false,
                            regulation.RspType, course.FilialId, user.ProfileName);
        // A non-zero ticket count takes precedence over the chosen control method, so a ticketed
        // program always gets a ticket-based protocol.
        if (course.TicketCount != 0)
        {
            GenerateAttestationProtocol(protocol, course);
        }
        else
        {
            // The switch compares ControlMethod with single flags. A combined value such as
            // TestTask | Training matches no case, adds no themes, and ends in the exception
            // below.
            switch (testSelectionDetail.ControlMethod)
            {
                case ControlComponents.TestTask:
                    await GenerateDocumentTest(protocol, course);
                    break;
                case ControlComponents.Training:
                    await GenerateTrainingTest(protocol, course);
                    break;
                case ControlComponents.CalculationTask:
                    await GenerateProgrammableTaskTest(protocol, course);
                    break;
                case ControlComponents.SequenceTask:
                    await GenerateSequenceTaskTest(protocol, course);
                    break;
            }
        }

        // Any generator that finds nothing, including a missing ticket, ends up here, so an empty
        // protocol is never saved.
        if (protocol.Themes.Count == 0)
        {
            throw new Exception("Для программы не настроен шаблон теста. Обратитесь к методисту направления");
        }

        // The protocol is stored together with its themes, their questions and answers.
        await _repositoryManager.ProtocolRepository.AddAsync(protocol);

        ProtocolThemeDto themeTestingResponse = new(protocol.Id);

        // The first theme is looked up only after the protocol is written. If none is found, the
        // response carries only the protocol id.
        var theme = await _repositoryManager.ProtocolThemeRepository.GetNextThemeContentTypeAsync(protocol.Id);
        if (theme != null)
        {
            themeTestingResponse.Id = theme.Id;
            themeTestingResponse.ComponentType = theme.ComponentType;
        }

        return new EntityResponseDto<ProtocolThemeDto>(themeTestingResponse);
    }

    /// <summary>
    /// Adds at most one theory theme, numbered 1, to the protocol. It adds nothing when no question
    /// is drawn.
    /// </summary>
    private async Task GenerateDocumentTest(Protocol protocol, QmCourseTestingData course)
    {
        // The program's theory components (documents with their question ids, groups and the
        // number of questions each puts into a test) are drawn by GenerateTest.
        IReadOnlyList<QmModuleComponentExtended> docs = await _repositoryManager.ModuleDocumentRepository.GetModuleDocumentTestDataAsync(course.Id, null);
        List<Guid> dquestionIds = GenerateTest(false, docs);

        if (dquestionIds.Count > 0)
        {
            int num = 1;
            ProtocolTheme theme = new(protocol.Id, 1, "Информация по учебному курсу", ComponentType.Theory);
            protocol.Themes.Add(theme);
            // Questions are numbered from 1 in the order they are returned, and their answers are
            // copied with the numbering, matching and correctness data of the source.
            foreach (QmQuestionExtended question in _repositoryManager.QuestionRepository.GetQuestionsExtended(dquestionIds))
            {
                ProtocolQuestion prewQuestion = new(theme.Id, num++, question.Name, question.QuestType, question.DocumentId, question.DocumentName, question.BookMark, question.FileData, question.Extension, question.ShowHint, question.Weight);
                foreach (QmAnswer answer in question.Answers)
                {
                    prewQuestion.Answers.Add(new ProtocolAnswer(prewQuestion.Id, answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec));
                }

                theme.Questions.Add(prewQuestion);
            }
        }
    }

    /// <summary>
    /// Each drawn training option becomes a theme numbered from 1, in the order the repository
    /// returns the options.
    /// </summary>
    private async Task GenerateTrainingTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmModuleComponentExtended> trainings = await _repositoryManager.ModuleTrainingRepository.GetModuleTrainingTestDataAsync(course.Id, null);
        // The ids from GenerateTest are passed straight to the repository, even when the list is
        // empty; the count check only follows the fetch.
        IReadOnlyList<QmTrainingOption> testsInfo = await _repositoryManager.TrainingOptionRepository.GetTrainingOptionsAsync(GenerateTest(false, trainings));
        if (testsInfo.Count > 0)
        {
            int num = 1;
            foreach (var info in testsInfo)
            {
                protocol.Themes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.TrainingName}. Вариант №{info.Num}", ComponentType.Training, info.AllowablePenalty, info.Id));
            }
        }
    }

    /// <summary>
    /// The drawn options are sorted by their option number before numbering, so theme 1 is the
    /// option with the lowest Num. For example, options 4 and 2 become themes 1 and 2 for options 2
    /// and 4.
    /// </summary>
    private async Task GenerateProgrammableTaskTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmModuleComponentExtended> tasks = await _repositoryManager.ModuleProgrammableTaskRepository.GetModuleProgrammableTaskTestDataAsync(course.Id, null);
        // ToList makes a mutable copy so it can be replaced by the sorted list below.
        List<QmProgrammableOption> optionsInfo = (await _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionsAsync(GenerateTest(false, tasks))).ToList();
        if (optionsInfo.Count > 0)
        {
            optionsInfo = optionsInfo.OrderBy(o => o.Num).ToList();
            int num = 1;
            foreach (var info in optionsInfo)
            {
                protocol.Themes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.ProgrammableTaskName}. Вариант №{info.Num}", ComponentType.CalculationTask, info.AllowablePenalty, info.Id));
            }
        }
    }
    /// <summary>
    /// Uses the same pattern as GenerateProgrammableTaskTest: the drawn sequence options are sorted
    /// by Num, then numbered from 1.
    /// </summary>
    private async Task GenerateSequenceTaskTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmModuleComponentExtended> tasks = await _repositoryManager.ModuleSequenceTaskRepository.GetModuleSequenceTaskTestDataAsync(course.Id, null);
        List<QmSequenceOption> optionsInfo = (await _repositoryManager.SequenceOptionRepository.GetSequenceOptionsAsync(GenerateTest(false, tasks))).ToList();
        if (optionsInfo.Count > 0)
        {
            optionsInfo = optionsInfo.OrderBy(o => o.Num).ToList();
            int num = 1;
            foreach (var info in optionsInfo)
            {
                // Sequence themes also carry the maximum score, which programmable task themes
                // do not have.
                protocol.Themes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.SequenceTaskName}. Вариант №{info.Num}", ComponentType.SequenceTask, info.AllowablePenalty, info.MaximumScore, info.Id));
            }
        }
    }

    /// <summary>
    /// Works synchronously, unlike the other generators. A null ticket leaves the protocol without
    /// themes, and the caller then throws.
    /// </summary>
    private void GenerateAttestationProtocol(Protocol protocol, QmCourseTestingData course)
    {
        // One of the program's tickets that has questions is drawn at random; its questions
        // become one theory theme.
        QmTicketTestingData ticket = _repositoryManager.TicketRepository.GetRandomTicket(course.Id);
        if (ticket == null)
        {
            return;
        }

        // The theme is named after the ticket's number and is always numbered 1, since it is the
        // only theme.
        ProtocolTheme theme = new(protocol.Id, 1, $"Билет №{ticket.Num}", ComponentType.Theory);
        int num = 1;
        // Questions keep the ticket's order and are numbered from 1.
        foreach (QmQuestionExtended question in ticket.Questions)
        {
            ProtocolQuestion prewQuestion = new ProtocolQuestion(theme.Id, num++, question.Name, question.QuestType, question.DocumentId, question.DocumentName, question.BookMark, question.FileData, question.Extension, question.ShowHint, question.Weight);
            foreach (QmAnswer answer in question.Answers)
            {
                prewQuestion.Answers.Add(new ProtocolAnswer(prewQuestion.Id, answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec));
            }

            theme.Questions.Add(prewQuestion);
        }
        // The theme is attached after all its questions are filled in. It is added even if the
        // ticket's question list is empty, in which case the protocol has one theme with no
        // questions.
        protocol.Themes.Add(theme);
    }
    #endregion
}
