/*
 * Serves the training section: listings and autocomplete for courses and attestation groups,
 * report generation into a temp folder, course trees, document and question data, and the start of
 * a test protocol. List actions take a JSON body, deserialize it into the shared search DTO and
 * branch on its pageid, reading extra keys such as groupid or rowid from the same body. Several
 * actions need the folder wwwroot/temp under the content root to exist already, and they fail
 * before calling any service if it does not. Every action catches all exceptions and returns an
 * error DTO as JSON.
 */
using global::System;
using global::System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using WE.Domain.Core.Enums;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;

namespace WE.Site.Training.Controllers
{
    public class TrainingController: WE.Site.Controllers.BaseController
    {
        /// <summary>
        /// This controller declares Roles.Methodist as its access rule to the base controller; the
        /// Library and Home controllers declare none.
        /// </summary>
        protected override Roles AccessRules
        {
            get
            {
                return Roles.Methodist;
            }
        }

        /// <summary>
        /// The base receives the service manager, host environment and config options. The actions
        /// below use the inherited _serviceManager, _hostingEnvironment and currentUserLogin.
        /// </summary>
        public TrainingController(
           IServiceManager serviceManager, 
           IWebHostEnvironment hostingEnvironment,
           IOptions<AssemblyConfigDto> options) : 
            base(serviceManager, hostingEnvironment, options)
        {
           
        }

        [HttpPost]
        public async Task<JsonResult> GetRecords([FromBody] JsonElement el)
        {
            try
            {
                var criteria = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // Three page codes map to three service calls: learning lists public programs,
                // attestable lists the user's groups, and programsgroup lists the programs of one
                // group. Any other value, null included, reaches the default branch.
                switch (criteria.pageid)
                {
                    case "learning":
                        {
                            var response = await _serviceManager.DesignerService
                                .GetPublicProgramsAsync(criteria, currentUserLogin);
                            return Json(response);
                        }                    
                    case "attestable":
                        {
                            var response = await _serviceManager.TutoringService
                                .GetUserGroupsAsync(criteria, currentUserLogin);
                            return Json(response);
                        }
                    case "programsgroup":
                        {
                            // groupid comes from the body outside the filter, and the request
                            // fails without it. This is the only branch that does not pass the
                            // current user's login to the service.
                            var groupId = this.GetPropertyFromBody<Guid>(el, "groupid");
                            if (!groupId.HasValue)
                            {
                                throw new Exception("Не задан код программы аттестации");
                            }

                            var response = await _serviceManager.TutoringService
                                .GetGroupProgramsAsync(criteria, groupId.Value);

                            return Json(response);
                        }
                    default:                        
                        // An ArgumentException is thrown here and a plain Exception elsewhere; the
                        // same handler below catches both.
                        throw new ArgumentException("Некорректно задан код страницы раздела «Обучение» " + criteria.pageid);
                }                
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Обучение»!", ex));
            }            
        }

        [HttpPost]
        public async Task<JsonResult> GetAutocompleteRecords([FromBody] JsonElement el)
        {
            try
            {
                var criteria = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // Only learning and attestable support autocomplete, so a programsgroup request
                // falls to default and returns an error.
                switch (criteria.pageid)
                {
                    case "learning":
                        {
                            var response = await _serviceManager.DesignerService
                                .GetPublicProgramAutocompleteRecordsAsync(criteria, currentUserLogin);
                            return Json(response);
                        }                    
                    case "attestable":
                        {
                            var response = await _serviceManager.TutoringService
                                .GetUserGroupAutocompleteRecordsAsync(criteria, currentUserLogin);
                            return Json(response);
                        }
                    default:
                        throw new ArgumentException("Некорректно задан код страницы раздела «Обучение» " + criteria.pageid);                        
                }    
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Обучение»!", ex));
            }
        }

        [HttpPost]
        public async Task<ActionResult> SaveReport([FromBody] JsonElement el)
        {
            try
            {
                // Both folders are derived from the content root: /app gives /app/wwwroot/template
                // for report templates and /app/wwwroot/temp for the output.
                string webRootPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot");
                var templDir = Path.Combine(webRootPath, "template");
                var tempDir = Path.Combine(webRootPath, "temp");
                // This check runs first, so a missing temp folder fails the request before any
                // report is generated.
                if (!Directory.Exists(tempDir))
                {
                    throw new DirectoryNotFoundException("Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                FileDto file = null;

                // rowid and format are read before pageid is inspected. rowid is then checked in
                // each branch, whereas format is handed to the service as read.
                var rowid = this.GetPropertyFromBody<Guid>(el, "rowid");
                var format = this.GetPropertyFromBody(el, "format");

                var filter = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // learning builds statistics for one course identified by rowid, and attestable
                // builds them for one attestation group. Both calls receive the template folder
                // path.
                switch (filter.pageid)
                {
                    case "learning":
                        {                            
                            if (!rowid.HasValue)
                            {
                                throw new Exception("Не задан код учебного курса");
                            }                            
                            file = await _serviceManager.TutoringService
                                .GetProgramUserTrainingStatisticsReportAsync(rowid.Value, currentUserLogin, format, templDir);
                        }
                        break;
                    case "attestable":
                        {
                            if (!rowid.HasValue)
                            {
                                throw new Exception("Не задан код программы аттестации");
                            }

                            file = await _serviceManager.TutoringService
                                .GetGroupUserTrainingStatisticsReportAsync(rowid.Value, currentUserLogin, format, templDir);
                        }
                        break;
                    default:
                        throw new ArgumentException("Некорректно задан код раздела «Обучение» " + filter.pageid);
                }

                // The bytes are written under the name the service chose, replacing any file of
                // that name already in temp. Only that name is returned to the client, not the
                // content.
                System.IO.File.WriteAllBytes(Path.Combine(tempDir, file.FullName), file.Data);

                return Json(new EntityResponseDto<string>(file.FullName));
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка формирования файла отчета раздела «Обучение»!", ex));
            }
        }

        [HttpGet]
        public async Task<JsonResult> GetStudyProgramTree(Guid programId)
        {
            try
            {                
                var response = await _serviceManager.DesignerService.GetUserProgramTreeAsync(programId, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения дерева учебного курса!", ex));
            }
        }

        [HttpGet]
        public async Task<JsonResult> GetDocumentTrainingData(Guid moduleId, Guid documentId)
        {
            try
            {
                string webRootPath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot");
                var tempDir = Path.Combine(webRootPath, "temp");
                if (!Directory.Exists(tempDir))
                {
                    throw new DirectoryNotFoundException("Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                var document = await _serviceManager.DesignerService.GetModuleDocumentTrainingDataAsync(moduleId, documentId);
                // The file is cached and attached only when both the document and its Data are
                // present. Otherwise the document, possibly null, is returned as fetched.
                if (document != null && document.Data != null)
                {
                    // The first argument is passed as null, so the document is identified by
                    // documentId alone. The service receives tempDir, and the bytes it returns
                    // replace document.Data.File.
                    var file = await _serviceManager.DesignerService.CacheDocumentBeforeOpenAsync(null, documentId, tempDir, currentUserLogin);
                    if (file != null && file.Data != null)
                    {
                        if (file != null && file.Data != null)
                        {
                            document.Data.File = file.Data;
                        }
                    }
                }

                return Json(document);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения данных по документу!", ex));
            }
        }

        [HttpGet]
        public async Task<JsonResult> GetProgramTraining(Guid programId, Guid? groupId, Double? rating)
        {
            try
            {
                // groupId and rating are optional and are forwarded as null when absent from the
                // query.
                var response = await _serviceManager.DesignerService.GetProgramTrainingAsync(programId, groupId, rating, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения данных по учебному курсу!", ex));
            }
        }

        [HttpGet]
        public async Task<JsonResult> GetRandomQuestion(Guid moduleId, Guid documentId, string bookMark)
        {
            try
            {
                // bookMark is forwarded exactly as given, including null or empty.
                var response = await _serviceManager.DesignerService.GetRandomQuestionAsync(moduleId, documentId, bookMark);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения случайного тестового задания!", ex));
            }
        }

        [HttpGet]
        public async Task<JsonResult> CacheQuestImageFileBeforeOpen(Guid questionId)
        {
            try
            {
                // Builds the same wwwroot/temp location as the other actions in a single Combine
                // call. The check again runs before the service is asked to cache the question's
                // image.
                var tempDir = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot", "temp");
                if (!Directory.Exists(tempDir))
                {
                    throw new DirectoryNotFoundException("Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
                }

                var response = await _serviceManager.DesignerService.CacheQuestImageFileBeforeOpenAsync(questionId, tempDir, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка кэширования файла тестового задания!", ex));
            }
        }

        [HttpPost]
        public async Task<JsonResult> StartTest(Guid? programid, Guid? moduleid)
        {
            try
            {
                // Both ids are required. The course id is checked first, so a request missing both
                // reports only the missing course.
                if (!programid.HasValue)
                {
                    throw new Exception("Не задан код учебного курса");
                }

                if (!moduleid.HasValue)
                {
                    throw new Exception("Не задан код учебного модуля");
                }

                // The protocol is created for the current user's login on the given course module.
                var response = await _serviceManager.TestingService
                    .CreateProtocolAsync(programid.Value, moduleid.Value, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка формирования протокола контроля!", ex));
            }
        }
    }
}
