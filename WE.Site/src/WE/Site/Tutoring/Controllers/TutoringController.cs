/*
 * Serves the tutoring section to the browser as JSON: it lists, autocompletes, reads, numbers,
 * deletes, reports on and edits groups, group programs, group members, self-testing programs and
 * knowledge-control protocols, and it can send protocols and alerts. Most actions read a page code
 * string and switch on it to choose one service method on the inherited _serviceManager. Calls
 * that act for a user also pass currentUserLogin. Every action runs its work inside try/catch and
 * turns any exception into an ErrorResponseDto, so the client always gets a JSON body and never an
 * unhandled exception. Page-specific ids such as groupid or rowid are read from the request body
 * by name. A missing one becomes an exception, which the catch reports.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Controllers;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace WE.Site.Tutoring.Controllers
{
    /// <summary>
    /// Holds no state of its own. The services, hosting environment, assembly config, current login
    /// and the GetPropertyFromBody helper all come from BaseController, so every action depends on
    /// the base class having set them up.
    /// </summary>
    public class TutoringController : BaseController
    {
        #region Реализация абстрактных методов
        /// <summary>
        /// Access to this controller is limited to the Tutor role through the base class's
        /// AccessRules hook.
        /// </summary>
        protected override Roles AccessRules
        {
            get
            {
                // No action below carries its own authorization attribute, so this single value
                // decides which role the base class admits for the whole controller.
                return Roles.Tutor;
            }
        }
        #endregion Реализация абстрактных методов

        #region Конструктор
        /// <summary>
        /// Only forwards the three dependencies to BaseController. Nothing is stored here, and the
        /// actions reach the services and config through the base class's fields.
        /// </summary>
        public TutoringController(IServiceManager serviceManager, IWebHostEnvironment hostingEnvironment, IOptions<AssemblyConfigDto> options) : base(serviceManager, hostingEnvironment, options)
        {
        }
        #endregion Конструктор


        #region Методы контроллера

        /// <summary>
        /// Действие по получению записей справочника раздела "Планирование"
        /// </summary>
        /// <param name="el">Параметры запроса, включая код страницы раздела "Планирование", для которой нужно получить записи</param>
        /// <returns>Записи справочника раздела "Планирование"</returns>
        [HttpPost]
        public async Task<JsonResult> GetRecords([FromBody] JsonElement el)
        {
            // The whole dispatch sits inside the try. A missing id, an unknown page code, a null
            // body or a service failure all end in the same generic error response.
            try
            {
                // The body is used in two ways. Newtonsoft maps the shared search fields and
                // pageid into SearchTableDto. The same JsonElement is queried again by name for
                // ids that only some pages need.
                SearchTableDto model = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // Обработка поступившего запроса
                switch (model.pageid)
                {
                    // Программы аттестации
                    case "group":
                        // The group list needs only the search model and no parent id.
                        DataTableResponseDto<GroupTableDto> response1 = await _serviceManager.TutoringService.GetGroupsAsync(model);
                        return Json(response1);

                    // Программа аттестации
                    case "groupprogram":
                        // Lists for a single group need its id. GetPropertyFromBody returns a
                        // nullable value, and a null is turned into an exception so that the catch
                        // reports it instead of the service receiving a bad id.
                        Guid? groupId = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        DataTableResponseDto<GroupCourseTableDto> response2 = await _serviceManager.TutoringService.GetGroupProgramsAsync(model, groupId.Value);
                        return Json(response2);

                    // Участник программы аттестации
                    case "groupmember":
                        Guid? groupId2 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId2.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        DataTableResponseDto<GroupMemberTableDto> response3 = await _serviceManager.TutoringService.GetGroupMembersAsync(model, groupId2.Value);
                        return Json(response3);

                    // Включить участника в программу аттестации
                    case "includemember":
                        Guid? groupId3 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId3.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        // This branch calls AdminService, not TutoringService. It returns the
                        // users that GetNotSelectedUsers reports for this group, with the group id
                        // passed before the search model.
                        DataTableResponseDto<UserProfileDto> response4 = await _serviceManager.AdminService.GetNotSelectedUsers(groupId3.Value, model);
                        return Json(response4);

                    // Ручное тестирование
                    case "selftesting":
                        // Self-testing and protocol lists are scoped by the current user's login
                        // instead of by a parent id taken from the body.
                        DataTableResponseDto<CourseTableDto> response5 = await _serviceManager.DesignerService.GetProgramsAsync(model, currentUserLogin);
                        return Json(response5);

                    //Протокол контроля знаний
                    case "protocol":
                        DataTableResponseDto<ProtocolTableDto> response6 = await _serviceManager.TestingService.GetProtocolsAsync(model, currentUserLogin);
                        return Json(response6);

                    // Разделы протокола контроля знаний
                    case "themes":
                        // Protocol themes need the protocol's id from the body field "protocolid".
                        Guid? protocolId = GetPropertyFromBody<Guid>(el, @"protocolid");
                        if (!protocolId.HasValue) throw new Exception(@"Не задан код протокола");
                        DataTableResponseDto<ProtocolThemeTableDto> response7 = await _serviceManager.TestingService.GetProtocolThemesAsync(model, protocolId.Value);
                        return Json(response7);

                    // Тестовые задания протокола контроля знаний
                    case "theoryprotocol":
                    // Two page codes share this branch, and both list the questions of one
                    // protocol theme. GetProtocolQuestionTables takes the theme id before the
                    // model, which is the reverse of its neighbours.
                    case "protocolquestion":
                        Guid? themeId = GetPropertyFromBody<Guid>(el, @"themeid");
                        if (!themeId.HasValue) throw new Exception(@"Не задан код темы протокола");
                        DataTableResponseDto<ProtocolQuestionTableDto> response8 = await _serviceManager.TestingService.GetProtocolQuestionTables(themeId.Value, model);
                        return Json(response8);

                    // Варианты ответов на тестовые задания
                    case "protocolallanswer":
                        // The list of all answer options for a question needs the question id from
                        // "questionid".
                        Guid? questionId = GetPropertyFromBody<Guid>(el, @"questionid");
                        if (!questionId.HasValue) throw new Exception(@"Не задан код тестового задания протокола");
                        DataTableResponseDto<ProtocolAnswerDto> response9 = await _serviceManager.TestingService.GetProtocolAllAnswersAsync(model, questionId.Value);
                        return Json(response9);

                    // Выбранные варианты ответов на тестовые вопросы
                    case "protocolselectedanswer":
                        Guid? questionId2 = GetPropertyFromBody<Guid>(el, @"questionid");
                        if (!questionId2.HasValue) throw new Exception(@"Не задан код тестового задания протокола");
                        // The question type arrives as an integer field "questType" and is cast to
                        // QuestionType. A C# enum cast does not check that the value is a defined
                        // member, so any integer, for example 7, reaches the service as
                        // (QuestionType)7.
                        int? questionType = GetPropertyFromBody<int>(el, @"questType");
                        if (!questionType.HasValue) throw new Exception(@"Не задан тип тестового задания");
                        DataTableResponseDto<ProtocolAnswerDto> response10 = await _serviceManager.TestingService.GetProtocolSelectedAnswersAsync(model, questionId2.Value, (QuestionType)questionType.Value);
                        return Json(response10);

                    // An unknown or null pageid falls through to this branch. The code is put into
                    // the message, so the client sees which value was rejected.
                    default:
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {model.pageid}");
                }
            }
            catch (Exception e)
            {
                // The exception goes into ErrorResponseDto together with a fixed message. How much
                // of e the client sees depends on that DTO.
                return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Действие по получению уникальных записей справочника раздела "Планирование"
        /// </summary>
        /// <param name="el">Параметры запроса, включая код страницы раздела "Планирование", для которой нужно получить записи</param>
        /// <returns>Записи справочника раздела "Планирование"</returns>
        [HttpPost]
        public async Task<JsonResult> GetAutocompleteRecords([FromBody] JsonElement el)
        {
            // Follows GetRecords but returns string lists for autocomplete. It covers fewer page
            // codes: themes, question and answer pages fall to the default branch here.
            try
            {
                // Same two-way reading as in GetRecords: the shared model comes from Newtonsoft,
                // and page ids come from the raw element.
                SearchTableDto model = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());

                // Обработка запроса
                switch (model.pageid)
                {
                    // Программы аттестации
                    case "group":
                        // Autocomplete for groups needs only the search model.
                        EntityResponseDto<IReadOnlyList<string>> response1 = await _serviceManager.TutoringService.GetGroupAutocompleteRecordsAsync(model);
                        return Json(response1);

                    // Программа аттестации
                    case "groupprogram":
                        // Autocomplete inside one group's programs, or among its members, requires
                        // groupid exactly as the list action does.
                        Guid? groupId = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        EntityResponseDto<IReadOnlyList<string>> response2 = await _serviceManager.TutoringService.GetGroupProgramAutocompleteRecordsAsync(model, groupId.Value);
                        return Json(response2);

                    // Участник программы аттестации
                    case "groupmember":
                        Guid? groupId2 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId2.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        EntityResponseDto<IReadOnlyList<string>> response3 = await _serviceManager.TutoringService.GetGroupMemberAutocompleteRecordsAsync(model, groupId2.Value);
                        return Json(response3);

                    // Пользователи, которые не являются участниками указанной программы аттестации
                    case "includemember":
                        // Candidate names come from AdminService.GetNotSelectedNames. It pairs
                        // with GetNotSelectedUsers in GetRecords, and both take the group id
                        // first.
                        Guid? groupId3 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId3.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        EntityResponseDto<IReadOnlyList<string>> response4 = await _serviceManager.AdminService.GetNotSelectedNames(groupId3.Value, model);
                        return Json(response4);

                    // Ручное тестирование
                    case "selftesting":
                        // Self-testing and protocol suggestions are limited by the current login,
                        // matching their list actions.
                        EntityResponseDto<IReadOnlyList<string>> response5 = await _serviceManager.DesignerService.GetProgramAutocompleteRecordsAsync(model, currentUserLogin);
                        return Json(response5);

                    //Протокол контроля знаний
                    case "protocol":
                        EntityResponseDto<IReadOnlyList<string>> response6 = await _serviceManager.TestingService.GetProtocolAutocompleteRecordsAsync(model, currentUserLogin);
                        return Json(response6);

                    // Any page code not listed above, including ones GetRecords accepts, is
                    // rejected here.
                    default:
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {model.pageid}");
                }
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Получить следующий номер записи по коду справочника
        /// </summary>
        /// <returns>Следующий номер записи справочника</returns>
        [HttpGet]
        public async Task<JsonResult> GetNextRecordNumber(Dictionary<string, string> queryStringParams)
        {
            // Reads the query string as a dictionary instead of typed parameters, so the action
            // checks each key itself.
            try
            {
                // Получить код филиала
                Guid? filialId = null;
                // filialid is optional. A missing key, an empty value or text that is not a Guid
                // (for example "abc") all leave filialId null and do not fail the request.
                if (queryStringParams.TryGetValue(@"filialid", out string filialId1) && !string.IsNullOrEmpty(filialId1) && Guid.TryParse(filialId1, out Guid filialId2))
                {
                    filialId = filialId2;
                }

                // Получить код страницы раздела
                if (!queryStringParams.TryGetValue(@"pageid", out string pageId1) || string.IsNullOrEmpty(pageId1)) throw new Exception(@"Некорректно задан код страницы раздела «Планирование»");

                // Обработка поступившего запроса
                switch (pageId1)
                {
                    // pageid has already been checked as non-empty, so only known codes get past
                    // this switch.
                    case "group":
                        // Passes the possibly null filialId straight to the service, which decides
                        // the next group number with or without a filial.
                        var response1 = await _serviceManager.TutoringService.GetNextGroupNumberAsync(filialId);
                        return Json(response1);

                    case "groupprogram":
                        // Group programs get a constant 0 wrapped in SimpleResponseDto, and no
                        // service is called.
                        return Json(new SimpleResponseDto<int>(0));

                    default:
                        // Other page codes have no numbering and are reported as errors.
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {pageId1}");
                }
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto($"Ошибка получения следующего номера записи справочных данных раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Получить запись по id и коду справочника
        /// </summary>
        /// <returns>Запись справочника</returns>
        [HttpGet]
        public async Task<JsonResult> GetRecord(string pageid, Guid id)
        {
            // pageid and id come from the query string. Only the two page codes below are
            // accepted.
            try
            {
                // Обработка поступившего запроса
                switch (pageid)
                {
                    // Returns the service's response object as-is. SendAlertUserInGroup reads its
                    // Data property the same way.
                    case "group":
                        var response1 = await _serviceManager.TutoringService.GetGroupAsync(id);
                        return Json(response1);

                    case "groupprogram":
                        // The id here is a group program record's id, not a group id.
                        var response2 = await _serviceManager.TutoringService.GetGroupProgramAsync(id);
                        return Json(response2);

                    // Any other page code produces an error response that names the code.
                    default:
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {pageid}");
                }
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto($"Ошибка получения записи справочных данных раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Действие по удалению записей справочника раздела "Планирование"
        /// </summary>
        /// <param name="pageid">Код страницы раздела "Планирование", для которой нужно удалить записи</param>
        /// <param name="ids">Ids записей для удаления</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> DeleteReferenceRecords(string pageid, Guid[] ids)
        {
            // Each branch awaits its deletion and breaks to the single success response after the
            // switch. Any exception skips that response and reports an error.
            try
            {
                // Обработка поступившего запроса
                switch (pageid)
                {
                    // Программы аттестации
                    case "group":
                        // Groups and group programs are deleted by id, with the current login
                        // passed along.
                        await _serviceManager.TutoringService.DeleteGroupsAsync(ids, currentUserLogin);
                        break;

                    // Программа аттестации
                    case "groupprogram":
                        await _serviceManager.TutoringService.DeleteGroupProgramsAsync(ids, currentUserLogin);
                        break;

                    // Участник программы аттестации
                    case "groupmember":
                        // Members are deleted first, and the users the service returns are then
                        // notified with ExclusionTrainingProgram. If the notification fails, the
                        // deletion has already happened but the client still gets an error.
                        var deletedUsers1 = await _serviceManager.TutoringService.DeleteGroupMembersAsync(ids, currentUserLogin);
                        await _serviceManager.AlertService.AddNotifyUpdateUserInGroup(NotificationEvent.ExclusionTrainingProgram, deletedUsers1, currentUserLogin);
                        break;

                    // Ручные тестирования
                    case "selftesting":
                        // Self-testing rows are deleted through
                        // TutoringService.DeleteGradeStatisticsAsync, not through the
                        // DesignerService that lists this page.
                        await _serviceManager.TutoringService.DeleteGradeStatisticsAsync(ids, currentUserLogin);
                        break;

                    //Протокол контроля знаний
                    case "protocol":
                        // Protocols are deleted through TestingService, matching the service that
                        // lists them.
                        await _serviceManager.TestingService.DeleteProtocolsAsync(ids, currentUserLogin);
                        break;

                    // Unknown page codes throw before any success response is built.
                    default:
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {pageid}");
                }

                // Reached only after one of the deleting branches completed without throwing.
                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка удаления справочных данных раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Действие по формированию файла отчета по записям справочника раздела "Планирование"
        /// </summary>
        /// <param name="el">Параметры отчета</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> SaveReport([FromBody] JsonElement el)
        {
            // Builds a report file in a format chosen by the client, writes it to wwwroot/temp,
            // and returns only its file name.
            try
            {
                // Every non-default branch below assigns data before it is used after the switch.
                FileDto data = null;
                // Пути до папок с шаблонами и временными файлами
                string wwwPath = Path.Combine(_hostingEnvironment.ContentRootPath, @"wwwroot");
                // The template folder is handed to the report services. The temp folder is where
                // this action writes the result.
                string tempateDirName = Path.Combine(wwwPath, @"template");
                string tempFilesDirName = Path.Combine(wwwPath, @"temp");

                // Only the temp folder is checked, and it is never created here. The template
                // folder's presence is left to the services.
                if (!Directory.Exists(tempFilesDirName))
                {
                    throw new DirectoryNotFoundException(@"Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                // format is read as plain text and passed through unchanged. The services decide
                // what it means and what Extension the file gets.
                string format = GetPropertyFromBody(el, "format");
                // The search model drives list-style reports. Single-row reports use rowid from
                // the same body instead.
                SearchTableDto model = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());

                switch (model.pageid)
                {
                    // Программы аттестации
                    case "group":
                        // With rowid, a statistics report for that one group is built. Without it,
                        // a list report follows the search model's filters.
                        Guid? row1 = GetPropertyFromBody<Guid>(el, @"rowid");
                        if (row1.HasValue)
                        {
                            data = await _serviceManager.TutoringService.GetGroupTrainingStatisticsReportAsync(row1.Value, format, tempateDirName);
                        }
                        else
                        {
                            data = await _serviceManager.TutoringService.GetGroupReportAsync(model, format, tempateDirName);
                        }
                        break;

                    // Программа аттестации
                    case "groupprogram":
                        // Program and member reports for a group need groupid, and they fail
                        // through the catch without it.
                        Guid? groupId3 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId3.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        data = await _serviceManager.TutoringService.GetGroupProgramReportAsync(model, groupId3.Value, format, tempateDirName);
                        break;

                    // Участник программы аттестации
                    case "groupmember":
                        Guid? groupId4 = GetPropertyFromBody<Guid>(el, @"groupid");
                        if (!groupId4.HasValue) throw new Exception(@"Не задан код программы аттестации");
                        data = await _serviceManager.TutoringService.GetGroupMemberReportAsync(model, groupId4.Value, format, tempateDirName);
                        break;

                    // Автоматизированное тестирование
                    case "selftesting":
                        // The self-testing report is always for one row, so rowid is required
                        // here.
                        Guid? row2 = GetPropertyFromBody<Guid>(el, @"rowid");
                        if (!row2.HasValue) throw new Exception(@"Не задан код учебного курса");
                        data = await _serviceManager.TutoringService.GetProgramTrainingStatisticsReportAsync(row2.Value, format, tempateDirName);
                        break;

                    // Протокол контроля знаний
                    case "protocol":
                    // Both page codes produce a protocol report. With rowid, an extended report
                    // for that one protocol is built, and the last flag tells the service whether
                    // the code was "testprotocol". Without rowid, a list report filtered by the
                    // current login is built.
                    case "testprotocol":
                        Guid? protocolId = GetPropertyFromBody<Guid>(el, @"rowid");
                        if (protocolId.HasValue)
                        {
                            // Missing options fall back to false and 0, so an extended report can
                            // be asked for with only rowid.
                            bool printOnlyIncorrectAnswers = GetPropertyFromBody<bool>(el, @"printOnlyIncorrectAnswers") ?? false;
                            ushort printDocumentName = GetPropertyFromBody<ushort>(el, @"printDocumentName") ?? 0;

                            data = await _serviceManager.TestingService.GetProtocolExtendedReportAsync(protocolId.Value, printOnlyIncorrectAnswers, printDocumentName, model.pageid == "testprotocol", format, tempateDirName);
                        }
                        else
                        {
                            data = await _serviceManager.TestingService.GetProtocolReportAsync(model, currentUserLogin, format, tempateDirName);
                        }
                        break;

                    default:
                        throw new ArgumentException($@"Некорректно задан код страницы раздела «Планирование» {model.pageid}");
                }

                // The extension check is an exact, case-sensitive match. HTML bytes are decoded as
                // UTF-8 and written back as UTF-8 text. Every other format is written as raw
                // bytes. An existing file with the same name is overwritten.
                if (data.Extension == ".html")
                {
                    System.IO.File.WriteAllText(Path.Combine(tempFilesDirName, data.FullName), System.Text.Encoding.UTF8.GetString(data.Data, 0, data.Data.Length), System.Text.Encoding.UTF8);
                }
                else
                {
                    System.IO.File.WriteAllBytes(Path.Combine(tempFilesDirName, data.FullName), data.Data);
                }

                // The client receives only the file name, not the content. The file stays in the
                // temp folder after this action returns.
                return Json(new EntityResponseDto<string>(data.FullName));
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка формирования файла отчета по справочным данным раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Действие по формированию и отправке протокола контроля знаний
        /// </summary>
        /// <param name="protocolId">Код протокола</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> SendToRsp(Guid? protocolId)
        {
            try
            {
                // The action only runs when the configured edition equals one fixed value. This
                // check comes before the protocol id is looked at.
                if (_assemblyConfig.Edition != @"NORVELOR") throw new Exception(@"Операция не доступна для текущей редакции системы");
                // Both null and Guid.Empty are rejected as a missing protocol id.
                if (protocolId == null || protocolId == Guid.Empty) throw new ArgumentException($@"Не задан код протокола контроля {protocolId}");

                // Путь до папки с шаблонами
                string wwwPath = Path.Combine(_hostingEnvironment.ContentRootPath, @"wwwroot");
                string tempateDirName = Path.Combine(wwwPath, @"template");

                // The service is given the template folder and the current login. Nothing is
                // written to the temp folder here.
                await _serviceManager.TestingService.SendProtocolToRspAsync(protocolId.Value, tempateDirName, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка формирования файла отчета по справочным данным раздела «Планирование»!", e));
            }
        }

        /// <summary>
        /// Действие по добавлению информации о записи справочника раздела "Планирование"
        /// </summary>
        /// <param name="grp">Модель записи, для которой нужно добавить информация</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> CreateGroup(GroupDto grp)
        {
            try
            {
                // The bound GroupDto is passed on unchanged with the current login. Any validation
                // happens in the service, and its exceptions reach the catch.
                await _serviceManager.TutoringService.AddGroupAsync(grp, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка создания программы аттестации!", e));
            }
        }

        /// <summary>
        /// Действие по обновлению информации о записи справочника раздела "Планирование"
        /// </summary>
        /// <param name="grp">Модель записи, для которой нужно обновить информацию</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> UpdateGroup(GroupDto grp)
        {
            try
            {
                // Updates go through the same kind of pass-through with the login attached.
                await _serviceManager.TutoringService.UpdateGroupAsync(grp, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка обновления программы аттестации!", e));
            }
        }

        /// <summary>
        /// Действие по копированию информации о записи справочника раздела "Планирование"
        /// </summary>
        /// <param name="grp">Модель записи, для которой нужно скопировать информацию</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> CopyGroup(GroupDto grp)
        {
            try
            {
                // Copying takes the whole GroupDto, not just an id, so the client sends the data
                // for the copy.
                await _serviceManager.TutoringService.CopyGroupAsync(grp, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка копирования программы аттестации!", e));
            }
        }
        /// <summary>
        /// Действие по отправке оповещения всем участникам программы
        /// </summary>
        /// <param name="groupId">Код программы аттестации, участников которой нужно оповестить</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> SendAlertUserInGroup(Guid? groupId)
        {
            try
            {
                // A null group id is rejected before any lookup.
                if (groupId == null)
                    throw new Exception("Не задан код программы аттестации");
                // Loads the group to learn its filial before notifying anyone.
                var group = await _serviceManager.TutoringService.GetGroupAsync((Guid)groupId);
                //проверяем права текущего пользователя на филиал программы аттестации
                if(group.Data.FilialId != null)
                {
                    // Edit rights on the group's filial are checked only when the group has one. A
                    // group without a filial skips the check, and its members are notified.
                    bool hasAccessRights = await _serviceManager.AdminService.IsUserHasEditRightsOnFilialAsync((Guid)group.Data.FilialId, currentUserLogin);
                    if (!hasAccessRights)
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // The notifier takes a list, so the single loaded group is wrapped in one.
                await _serviceManager.AlertService.AddNotifyUserInGroupAboutTrainingStart(new List<GroupDto> { group.Data}, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка отправки оповещения участникам программы аттестации!", e));
            }
        }

        /// <summary>
        /// Действие по добавлению учебного курса в указанную программу аттестации
        /// </summary>
        /// <param name="grp">Модель записи, для которой нужно добавить учебный курс</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> CreateGroupProgram(GroupCourseDto grp)
        {
            try
            {
                // Adds a course to a group program through TutoringService, passing the current
                // login.
                await _serviceManager.TutoringService.AddGroupProgramAsync(grp, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка добавления учебного курса в программу аттестации!", e));
            }
        }

        /// <summary>
        /// Действие по обновлению информации о записи справочника раздела "Планирование"
        /// </summary>
        /// <param name="grp">Модель записи, для которой нужно обновить информацию</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> UpdateGroupProgram(GroupCourseDto grp)
        {
            try
            {
                // Updates a group program record the same way as its creation: DTO and login go
                // straight to the service.
                await _serviceManager.TutoringService.UpdateGroupProgramAsync(grp, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка обновления учебного курса программы аттестации!", e));
            }
        }

        /// <summary>
        /// Действие по добавлению участников в группу
        /// </summary>
        /// <param name="ids">Идентификаторы участников, которые нужно включить в программу аттестации</param>
        /// <param name="groupid">Идентификатор программы аттестации, в которую назначаются участники</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> IncludeMembersToGroup(Guid[] ids, Guid? groupid)
        {
            try
            {
                // ids are not checked here. The service returns the users it actually added, and
                // only those are passed on with InclusionTrainingProgram, after the inclusion has
                // completed.
                if (groupid == null) throw new Exception(@"Не задан код программы аттестации");

                //включаем участников в программу аттестации
                var addedUsers = await _serviceManager.TutoringService.IncludeMembersToGroupAsync(ids, (Guid)groupid, currentUserLogin);
                //отправляем оповещение
                await _serviceManager.AlertService.AddNotifyUpdateUserInGroup(NotificationEvent.InclusionTrainingProgram, addedUsers, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка включения участников в программу аттестации!", e));
            }
        }

        /// <summary>
        /// Passes the selected ids and the represent flag unchanged. What the flag does is decided
        /// by MakeATutorAsync.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> MakeATutor(Guid[] ids, bool represent)
        {
            try
            {
                // The current login is passed along with the ids and flag, and a failure is
                // reported with this action's own error message.
                await _serviceManager.TutoringService.MakeATutorAsync(ids, represent, currentUserLogin);

                return Json(new SuccessResponseDto());
            }
            catch (Exception e)
            {
                return Json(new ErrorResponseDto("Ошибка назначения представителей группы!", e));
            }
        }
        #endregion Методы контроллера
    }
}
