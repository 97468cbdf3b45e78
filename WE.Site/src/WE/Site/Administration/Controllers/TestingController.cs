/*
 * Serves the JSON endpoints of the knowledge-control pages: control and program information,
 * creating a control protocol, loading and saving answers for theory, «Расчёт», «Тренировка» and
 * «Последовательность» tasks, finishing a task, the protocol header and a cached question image.
 * Each action is a thin wrapper. It passes its arguments to one TestingService method, adding the
 * current user's login or a folder path where needed, and returns that method's response as JSON.
 * Every action catches all exceptions and returns an ErrorResponseDto with a fixed,
 * action-specific message, so failures reach the client as JSON. The service manager, the hosting
 * environment and the current login are inherited from the base controller.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using System.IO;
using System.Threading.Tasks;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Controllers;
using System;
using System.Collections.Generic;

namespace WE.Site.Administration.Controllers
{
    /// <summary>
    /// Контроллер котроля знаний
    /// </summary>
    public class TestingController : BaseController
    {
        /// <summary>
        /// Задает права доступа к действиям контроллера
        /// </summary>
        protected override Roles AccessRules
        {
            get
            {
                // One role value covers every action of this controller; no action here declares
                // its own access rule.
                return Roles.Attestable;
            }
        }

        /// <summary>
        /// Проверяет, начато ли обучение по программе
        /// </summary>
        /// <returns>true, если страницу не нужно обновлять</returns>
        protected override bool IsPageOutOfDate()
        {
            // The field name "tstamp" and the value 1 go to the inherited check unchanged, and
            // their meaning is decided there, so changing them changes what IsPageOutOfDate
            // reports for this controller.
            return IsPageOutOfTimeStamp("tstamp", 1);
        }

        /// <summary>
        /// Holds no state of its own; all three dependencies go straight to the base controller,
        /// which supplies the service manager and hosting environment used by the actions.
        /// </summary>
        public TestingController(IServiceManager serviceManager, IWebHostEnvironment hostingEnvironment, IOptions<AssemblyConfigDto> options) : base(serviceManager, hostingEnvironment, options) { }

        /// <summary>
        /// Получение результата контроля знаний
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetTestingInfo(Guid? programid, int? controlType)
        {
            try
            {
                // programid and controlType go to the service unchecked, null included, together
                // with the current user's login; unlike the task actions below, this action does
                // not reject missing values itself.
                EntityResponseDto<TestingDataDto> response = await _serviceManager.TestingService.GetTestingDataAsync(programid, controlType, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                // The exception is wrapped together with a fixed message and the JSON is returned
                // from the catch block, so service exceptions do not propagate out of the action.
                return Json(new ErrorResponseDto("Ошибка получения информации о контроле!", ex));
            }
        }

        /// <summary>
        /// Запрашивает информацию по программе
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetProgramInfo(Guid programid)
        {
            try
            {
                // programid is not nullable, so unlike the actions with Guid? arguments a missing
                // value is not rejected here; whatever the model binder produces is handed to the
                // service.
                EntityResponseDto<CourseTestingDataDto> response = await _serviceManager.TestingService.GetProgramTestingDataAsync(programid);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения информации о контроле!", ex));
            }
        }
        /// <summary>
        /// Начинает тестирование
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> StartTest(TestingDataDto testSelectionDetail)
        {
            try
            {
                // The selection object bound from the request is passed whole, with the current
                // user's login, to the service that creates the control protocol; the load, save
                // and finish actions below all address a protocol by its id.
                EntityResponseDto<ProtocolThemeDto> response = await _serviceManager.TestingService.CreateProtocolAsync(testSelectionDetail, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка формирования протокола контроля!", ex));
            }
        }

        /// <summary>
        /// Завершает контроль по выбранному заданию
        /// </summary>
        /// <param name="protocolId">Код протокола</param>
        /// <param name="themeId">Код задания</param>
        /// <param name="isTimeOff">Если true - выполнение задания остановлено по истечении времени</param>
        /// <param name="isEnd">>Если true - Завершить выполнения задания</param>
        [HttpPost]
        public async Task<JsonResult> FinishTestingByTask(Guid protocolId, Guid themeId, bool isTimeOff, bool isEnd)
        {
            try
            {
                // Both flags are forwarded as they are; this action does not check that the
                // protocol or the task exists, which is left to the service.
                EntityResponseDto<ProtocolThemeDto> response = await _serviceManager.TestingService.CalculateProtocolByThemeAsync(protocolId, themeId, isTimeOff, isEnd);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка завершения контроля по заданию!", ex));
            }
        }

        
        #region ТЕСТИРОВАНИЕ ПО ТЕОРЕТИЧЕСКОМУ ЗАДАНИЮ

        /// <summary>
        /// Возвращает информацию о вопросах и ответах по заданию типа теоритическое тестирование
        /// </summary>
        /// <param name="protocolId">Код протокола контроля</param>
        /// <param name="themeId">Код задания в протоколе контроля</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetTheoryTestingData(Guid? protocolId, Guid? themeId)
        {
            try
            {
                // Nullable ids let the request bind even when a value is missing; the guards throw
                // inside the try block, so a missing id comes back as the same error JSON as a
                // service failure, with this exception's text attached.
                if (protocolId == null)
                {
                    throw new Exception($"Некорректно задан код протокола контроля {protocolId}");
                }
                if (themeId == null)
                {
                    throw new Exception($"Некорректно задан код задания {themeId}");
                }

                // .Value relies on the two guards above; without them a missing id would throw
                // InvalidOperationException at this point instead.
                EntityResponseDto<ProtocolTheoryTestingDataDto> response = await _serviceManager.TestingService.GetTheoryTestingDataAsync(protocolId.Value, themeId.Value);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка загрузки информации о задании типа теория!", ex));
            }
        }

        /// <summary>
        /// Сохраняет ответы по заданию теоретического типа
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> SaveProtocolTheoryAnswers(Guid protocolId, Guid questionId, Guid? nextQuestionId, int testTime, List<ProtocolAnswerDto> answers)
        {
            try
            {
                // nextQuestionId may be null and is passed on as such; testTime and the answer
                // list go through unchanged, and an empty or missing list is not checked here.
                EntityResponseDto<ProtocolQuestionDto> response = await _serviceManager.TestingService.SaveProtocolTheoryAnswersAsync(protocolId, questionId, nextQuestionId, testTime, answers);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка сохранения ответов!", ex));
            }
        }
        #endregion

        #region ТИП ТЕСТИРОВАНИЯ ПО ЗАДАНИЯМ ВИДА "РАСЧЕТ"

        /// <summary>
        /// Возвращает информацию по технологическому заданию для тестирования
        /// </summary>
        /// <param name="protocolId">Код протокола контроля</param>
        /// <param name="themeId">Код задания в протоколе контроля</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetProgrammableTestingData(Guid? protocolId, Guid? themeId)
        {
            try
            {
                // The guards run in the same order as in the theory action, so a request missing
                // both ids reports the protocol id.
                if (protocolId == null)
                {
                    throw new Exception($"Некорректно задан код протокола контроля {protocolId}");
                }
                if (themeId == null)
                {
                    throw new Exception($"Некорректно задан код задания {themeId}");
                }

                // The temp folder is expected at <content root>/wwwroot/temp; it is only checked,
                // never created, so while it is missing every «Расчёт» load fails with the folder
                // message. The service receives the path as an argument.
                string tempPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot", "temp");
                if (!Directory.Exists(tempPath))
                {
                    throw new Exception($"Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                EntityResponseDto<ProtocolProgrammableTestingDataDto> response = await _serviceManager.TestingService.GetProgrammableTestingDataAsync(protocolId.Value, themeId.Value, tempPath);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка загрузки информации о задании типа «Расчёт»!", ex));
            }
        }

        /// <summary>
        /// Сохраняет ответы по заданию типа «Расчёт»
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SaveProtocolProgrammableAnswers(Guid protocolId, Guid themeId, int testTime, int numLine, string textLine, double currentFine, int actionType)
        {
            try
            {
                // All values of one recorded line go to the service in a single call: its number,
                // text, the current penalty and an action code; numLine and actionType are not
                // range-checked here.
                EntityResponseDto<string> response = await _serviceManager.TestingService.SaveProtocolProgrammableAnswersAsync(protocolId, themeId, testTime, numLine, textLine, currentFine, actionType);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка сохранения ответов решения задания типа «Расчёт»!", ex));
            }
        }

        /// <summary>
        /// Возвращает информацию по технологическому заданию для тестирования
        /// </summary>
        /// <param name="protocolId">Код протокола контроля</param>
        /// <param name="themeId">Код задания в протоколе контроля</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetTrainingTestingData(Guid? protocolId, Guid? themeId)
        {
            try
            {
                if (protocolId == null)
                {
                    throw new Exception($"Некорректно задан код протокола контроля {protocolId}");
                }
                if (themeId == null)
                {
                    throw new Exception($"Некорректно задан код задания {themeId}");
                }

                // Same folder check as in the «Расчёт» action; the path is built on each request,
                // so the check reflects the folder as it exists at that moment.
                string tempPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot", "temp");
                if (!Directory.Exists(tempPath))
                {
                    throw new Exception($"Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                EntityResponseDto<ProtocolTrainingTestingDataDto> response = await _serviceManager.TestingService.GetTrainingTestingDataAsync(protocolId.Value, themeId.Value, tempPath);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка загрузки информации о задании типа «Тренировка»!", ex));
            }
        }


        /// <summary>
        /// Сохраняет ответы по заданию типа «Тренировка»
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SaveProtocolTrainingAnswers(Guid protocolId, Guid themeId, int testTime, int numLine, string textLine, double currentFine, double operationPenalty, int actionType)
        {
            try
            {
                // Differs from the «Расчёт» save only by the extra operationPenalty passed next to
                // currentFine; both return a string response.
                EntityResponseDto<string> response = await _serviceManager.TestingService.SaveProtocolTrainingAnswersAsync(protocolId, themeId, testTime, numLine, textLine, currentFine, operationPenalty, actionType);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка сохранения операции при выполнении задания типа «Тренировка»!", ex));
            }
        }

        /// <summary>
        /// Возвращает информацию по технологическому заданию для тестирования
        /// </summary>
        /// <param name="protocolId">Код протокола контроля</param>
        /// <param name="themeId">Код задания в протоколе контроля</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetSequenceTestingData(Guid? protocolId, Guid? themeId)
        {
            try
            {
                if (protocolId == null)
                {
                    throw new Exception($"Некорректно задан код протокола контроля {protocolId}");
                }
                if (themeId == null)
                {
                    throw new Exception($"Некорректно задан код задания {themeId}");
                }

                // Third copy of the temp folder check; the same path is also built in
                // CacheQuestImageFileBeforeOpen, so a change of location must be made in all four
                // places.
                string tempPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot", "temp");
                if (!Directory.Exists(tempPath))
                {
                    throw new Exception($"Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                EntityResponseDto<ProtocolSequenceTestingDataDto> response = await _serviceManager.TestingService.GetSequenceTestingDataAsync(protocolId.Value, themeId.Value, tempPath);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка загрузки информации о задании типа «Последовательность»!", ex));
            }
        }


        /// <summary>
        /// Сохраняет ответы по заданию типа «Последовательность»
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SaveProtocolSequenceAnswers(Guid protocolId, Guid themeId, int testTime, Guid answerId, double answer, int currentTestItemNum)
        {
            try
            {
                // One answer per call, given by answerId, its numeric value and
                // currentTestItemNum; the returned ProtocolSequenceTestItemDto is passed back to
                // the client as is.
                EntityResponseDto<ProtocolSequenceTestItemDto> response = await _serviceManager.TestingService.SaveProtocolSequenceAnswersAsync(protocolId, themeId, testTime, answerId, answer, currentTestItemNum);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка сохранения ответа при решении задания типа «Последовательность»!", ex));
            }
        }
        #endregion

        /// <summary>
        /// Возвращает сведения о шапке выполняемого теста
        /// </summary>
        /// <param name="protocolId">Код протокола контроля</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> GetProtocolHeader(Guid protocolId)
        {
            try
            {
                // The template folder path is built but, unlike the temp folder in other actions,
                // not checked for existence; a missing folder shows up only if the service fails
                // on it.
                string wwwroot = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot");
                string templatePath = Path.Combine(wwwroot, "template");
                EntityResponseDto<ProtocolHeaderDto> response = await _serviceManager.TestingService.GetProtocolHeaderAsync(protocolId, templatePath, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка загрузки информации о протоколе контроля!", ex));
            }
        }

        /// <summary>
        /// Получить файл изображения тестового задания
        /// </summary>
        /// <param name="questionId">Код тестового задания</param>
        /// <returns>запрос к тестовым заданиям с изображением</returns>
        [HttpGet]
        public async Task<JsonResult> CacheQuestImageFileBeforeOpen(Guid questionId)
        {
            try
            {
                // Same temp path as the task loads; here a DirectoryNotFoundException is thrown,
                // but the catch below treats every exception type alike, so the client sees the
                // same error JSON.
                string tempPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot", "temp");
                if (!Directory.Exists(tempPath))
                {
                    throw new DirectoryNotFoundException($"Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }
                // The question id, temp folder and current login go to the service, whose string
                // result is returned in the response.
                EntityResponseDto<string> response = await _serviceManager.TestingService.CacheQuestImageFileBeforeOpenAsync(questionId, tempPath, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка кэширования файла тестового задания!", ex));
            }
        }
    }
}
