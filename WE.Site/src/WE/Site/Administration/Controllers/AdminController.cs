/*
 * Serves the administration section's JSON endpoints for users, filials, posts, departments,
 * configuration records, alert templates, logs and system settings. Most actions take a page code
 * (pageid or actid) and dispatch through a switch to one service on the injected _serviceManager,
 * so adding a page means adding a case to every action that should support it. An unknown code
 * throws inside the try, and each action's catch wraps any failure in an ErrorResponseDto with a
 * fixed message, so failures inside the try come back as a JSON error body rather than an HTTP
 * error. Write actions pass currentUserLogin from the base controller to the services. The report
 * and template actions write the generated bytes into wwwroot/temp and return only the file name.
 */
#nullable enable
namespace WE.Site.Administration.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Net.Mail;
using System.Threading.Tasks;

using System.Linq;

using System.Text.RegularExpressions;

using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using WE.Common.Services;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Contracts.Logging;
using WE.Services.Contracts.Settings;
using WE.Services.Interfaces.Business.Logging;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Controllers;

/// <summary>
/// Every public action here returns a JSON payload built by a service, or a SuccessResponseDto or
/// ErrorResponseDto built here. The set of page codes accepted differs from action to action, so a
/// code that works in one action can hit the default branch in another.
/// </summary>
public class AdminController : BaseController
{
    /// <summary>
    /// Overrides the base class's access rule so that this controller declares the Administrator
    /// role.
    /// </summary>
    protected override Roles AccessRules => Roles.Administrator;

    /// <summary>
    /// All three dependencies go to the base constructor, which supplies the _serviceManager,
    /// _hostingEnvironment and _assemblyConfig members used below.
    /// </summary>
    public AdminController(IServiceManager serviceManager, IWebHostEnvironment hostingEnvironment, IOptions<AssemblyConfigDto> options) : base(serviceManager, hostingEnvironment, options) { }

    /// <summary>
    /// Returns one grid page for the given page code. Most cases hand the whole SearchTableDto to a
    /// service, which does its own paging and sorting; the "adsearch" case does its filtering,
    /// sorting and paging in memory in this method.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> GetRecords([FromBody] SearchTableDto search)
    {
        try
        {
            // There is no "filial" case here, so a filial request falls to the default branch and
            // returns an error. Filials are read through GetFilialTree instead.
            switch (search.pageid)
            {
                case "user":
                    return Json(await _serviceManager.AdminService.GetUsersAsync(search));
                case "post":
                    return Json(await _serviceManager.AdminService.GetPostsAsync(search));
                case "department":
                    return Json(await _serviceManager.AdminService.GetDepartmentsAsync(search));
                case "debconfig":
                    return Json(await _serviceManager.SettingService.GetDebConfigsAsync(search));
                case "webexpconfig":
                    return Json(await _serviceManager.ApiSettingService.GetRecordsAsync(search));
                case "alerttemplate":
                    return Json(await _serviceManager.AlertService.GetAlertTemplatesAsync(search));
                case "adsearch":
                    // A blank query returns an empty page with zero pages, zero current page and
                    // zero records, and the directory is not searched at all.
                    if (string.IsNullOrWhiteSpace(search.search_data))
                    {
                        return Json(new DataTableResponseDto<ADUser>(0, 0, 0, new List<ADUser>()));
                    }
                    // The length is measured on the untrimmed text, so " a" passes this check. The
                    // exception text becomes the inner error of the ErrorResponseDto built in the
                    // catch.
                    if (search.search_data.Length < 2)
                    {
                        throw new Exception("Поисковый запрос должен содержать минимум 2 символа");
                    }
                    // The directory service is created per request with new, not taken from the
                    // service manager.
                    var adService = new WE.Common.Services.ADService();
                    // The numeric search_param is cast straight to ADSearchType, so the client's
                    // value selects the search mode.
                    var adUsers = adService.FindAll((ADSearchType)search.search_param, search.search_data);
                    // The total is taken before paging, so it counts every match, not just the
                    // returned page.
                    var totalRecords = adUsers.Count();
                    // Rounds up so that a partial last page still counts, e.g. 45 records with 20
                    // rows per page gives Ceiling(2.25) = 3 pages. Zero records give 0 pages
                    // without dividing.
                    var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / (double)search.rows) : 0;
                    // Maps the grid's sort column name to an ADUser property. Any other value,
                    // including null, sorts by Surname. "compayName" must match the client's
                    // spelling to be selected.
                    Func<ADUser, string?> keySelector = search.sidx switch
                    {
                        "givenName" => m => m.GivenName,
                        "winLogin" => m => m.WinLogin,
                        "emailAddress" => m => m.EmailAddress,
                        "compayName" => m => m.CompayName,
                        _ => m => m.Surname
                    };
                    // Only the exact string "asc" sorts ascending; anything else, including null
                    // or "ASC", sorts descending. With the default string comparer, null keys come
                    // first when ascending.
                    adUsers = search.sord == "asc"
                        ? adUsers.OrderBy(keySelector).ToList()
                        : adUsers.OrderByDescending(keySelector).ToList();
                    // Pages are 1-based, e.g. page 2 with 20 rows skips 20 and takes records 21 to
                    // 40. LINQ Skip treats a negative count as zero, so page 0 returns the first
                    // page's rows while still reporting page 0.
                    return Json(new DataTableResponseDto<ADUser>(totalPages, search.page, totalRecords, adUsers.Skip((search.page - 1) * search.rows).Take(search.rows).ToList()));
                case "session":
                    return Json(await _serviceManager.SessionLogService.GetRecordsAsync(search));
                case "systemlog":
                    return Json(await _serviceManager.SystemLogService.GetRecordsAsync(search));
                case "interaction":
                    return Json(await _serviceManager.SystemInteractionLogService.GetRecordsAsync(search));

                default:
                    // This exception is caught just below, so the client gets an ErrorResponseDto
                    // naming the bad page code, not an HTTP 500.
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {search.pageid}");
            }
        }
        catch (Exception exc)
        {
            // Catches everything thrown above, including the validation exceptions, and reports
            // each under the same general message with the exception attached.
            return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Администрирование»!", exc));
        }
    }
    /// <summary>
    /// Returns key and text pairs filtered by search_data for lookups. Unlike GetRecords this
    /// supports "filial", and the post and department lists are narrowed to search.filialid.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> GetRecordsKeyText([FromBody] SearchDto search)
    {
        try
        {
            switch (search.pageid)
            {
                case "user":
                    return Json(await _serviceManager.AdminService.GetUsersAsync(search.search_data));
                case "filial":
                    return Json(await _serviceManager.AdminService.GetFilialsAsync(search.search_data));
                case "post":
                    return Json(await _serviceManager.AdminService.GetPostsAsync(search.filialid, search.search_data));
                case "department":
                    return Json(await _serviceManager.AdminService.GetDepartmentsAsync(search.filialid, search.search_data));

                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {search.pageid}");
            }
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Администрирование»!", exc));
        }
    }
    /// <summary>
    /// Feeds autocomplete fields. Each case passes the whole SearchTableDto to its service, and
    /// filials are not covered.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> GetAutocompleteRecords([FromBody] SearchTableDto search)
    {
        try
        {
            switch (search.pageid)
            {
                case "user":
                    return Json(await _serviceManager.AdminService.GetUserAutocompleteRecordsAsync(search));
                case "debconfig":
                    return Json(await _serviceManager.SettingService.GetDebConfigAutocompleteRecordsAsync(search));
                case "webexpconfig":
                    return Json(await _serviceManager.ApiSettingService.GetRecordsBySelectorAsync(search));
                case "department":
                    return Json(await _serviceManager.AdminService.GetDepartmentAutocompleteRecordsAsync(search));
                case "post":
                    return Json(await _serviceManager.AdminService.GetPostAutocompleteRecordsAsync(search));
                case "alerttemplate":
                    return Json(await _serviceManager.AlertService.GetAlertTemplateAutocompleteRecordsAsync(search));

                case "session":
                    return Json(await _serviceManager.SessionLogService.GetRecordsBySelectorAsync(search));
                case "systemlog":
                    return Json(await _serviceManager.SystemLogService.GetRecordsBySelectorAsync(search));
                case "interaction":
                    return Json(await _serviceManager.SystemInteractionLogService.GetRecordsBySelectorAsync(search));

                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {search.pageid}");
            }
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Администрирование»!", exc));
        }
    }

    /// <summary>
    /// Returns the number to prefill on a new record's form. "adsearch" shares the user numbering,
    /// so a user picked from the directory search gets the same next number as a user entered by
    /// hand. A null filialid is passed on to the service unchanged.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> GetNextRecordNumber(string pageid, Guid? filialid)
    {
        try
        {
            switch (pageid)
            {
                case "adsearch":
                case "user":
                    return Json(await _serviceManager.AdminService.GetNextUserNumberAsync(filialid));
                case "filial":
                    return Json(await _serviceManager.AdminService.GetNextFilialNumberAsync());
                case "post":
                    return Json(await _serviceManager.AdminService.GetNextPostNumberAsync(filialid));
                case "department":
                    return Json(await _serviceManager.AdminService.GetNextDepartmentNumberAsync(filialid));
                case "debconfig":
                case "webexpconfig":
                    // These two pages have no numbering service, so the answer is always 1,
                    // wrapped in SimpleResponseDto<int>.
                    return Json(new SimpleResponseDto<int>(1));
           

                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {pageid}");
            }

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения следующего номера записей справочных данных раздела «Администрирование»!", exc));
        }
    }

    /// <summary>
    /// Loads one record by id for the edit form. Logs and the directory search have no
    /// single-record case and go to the default branch.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> GetRecord(string pageid, Guid id)
    {
        try
        {
            switch (pageid)
            {
                case "user":
                    return Json(await _serviceManager.AdminService.GetUserAsync(id));
                case "filial":
                    return Json(await _serviceManager.AdminService.GetFilialAsync(id));
                case "post":
                    return Json(await _serviceManager.AdminService.GetPostAsync(id));
                case "department":
                    return Json(await _serviceManager.AdminService.GetDepartmentAsync(id));
                case "debconfig":
                    return Json(await _serviceManager.SettingService.GetDebConfigAsync(id));
                case "webexpconfig":
                    return Json(await _serviceManager.ApiSettingService.GetRecordAsync(id));
                case "alerttemplate":
                    return Json(await _serviceManager.AlertService.GetAlertTemplateAsync(id));
                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {pageid}");
            }

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения справочных данных раздела «Администрирование»!", exc));
        }
    }
    /// <summary>
    /// Deletes a batch of records by id for the given page. Filials are deleted through
    /// DeleteFilial, and alert templates have no delete case.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> DeleteRecords(string pageid, Guid[] ids)
    {
        try
        {
            switch (pageid)
            {
                case "user":
                    // The user service returns the deleted users, and only then are the
                    // notifications sent for those users. If the notification call throws, the
                    // deletion has already been done and the client still receives the error
                    // response.
                    var users = await _serviceManager.AdminService.DeleteUsersAsync(ids, currentUserLogin);
                    await _serviceManager.AlertService.AddNotifyDeleteProfiles(users, currentUserLogin);
                    break;
                case "post":
                    await _serviceManager.AdminService.DeletePostsAsync(ids, currentUserLogin);
                    break;
                case "department":
                    await _serviceManager.AdminService.DeleteDepartmentsAsync(ids, currentUserLogin);
                    break;
                case "webexpconfig":
                    await _serviceManager.ApiSettingService.DeleteAsync(ids, currentUserLogin);
                    break;
                case "debconfig":
                    await _serviceManager.SettingService.DeleteConfigsAsync(ids, currentUserLogin);
                    break;
                case "session":
                    await _serviceManager.SessionLogService.DeleteAsync(ids, currentUserLogin);
                    break;
                case "systemlog":
                    await _serviceManager.SystemLogService.DeleteAsync(ids, currentUserLogin);
                    break;
                case "interaction":
                    await _serviceManager.SystemInteractionLogService.DeleteAsync(ids, currentUserLogin);
                    break;
                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {pageid}");

            }
            // Reached only when the switch ran without throwing; the default branch throws, so an
            // unknown page never returns success.
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка удаления справочных данных раздела «Администрирование»!", exc));

        }
    }
    /// <summary>
    /// Builds a report file for a grid page. The body arrives as a raw JsonElement so that the
    /// "format" property can be read on its own and the same JSON can then be deserialized into
    /// SearchTableDto.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> SaveReport([FromBody] JsonElement el)
    {
#nullable disable
        try
        {
            FileDto file = null;
            // The folders are under ContentRootPath/wwwroot. The template folder is passed to the
            // services, and the temp folder is checked but never created here.
            string _rootpath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot");
            string _template = Path.Combine(_rootpath, "template");
            var temp = Path.Combine(_rootpath, "temp");
            if (!Directory.Exists(temp))
            {
                throw new DirectoryNotFoundException("Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
            }
            var format = GetPropertyFromBody(el, "format");
            // The raw JSON text is deserialized again with Newtonsoft.Json, so SearchTableDto
            // binding follows Newtonsoft's rules, not System.Text.Json's.
            var search = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
            switch (search.pageid)

            {

                case "user":
                    file = await _serviceManager.AdminService.GetUserReportAsync(search, format, _template);
                    break;

                // The filial report ignores the search filters and receives only the format and
                // template folder.
                case "filial":
                    file = await _serviceManager.AdminService.GetFilialReportAsync(format, _template);
                    break;
                case "post":
                    file = await _serviceManager.AdminService.GetPostReportAsync(search, format, _template);
                    break;
                case "department":
                    file = await _serviceManager.AdminService.GetDepartmentReportAsync(search, format, _template);
                    break;
                case "debconfig":
                    file = await _serviceManager.SettingService.GetDebConfigReportAsync(search, format, _template);
                    break;
                case "webexpconfig":
                    file = await _serviceManager.ApiSettingService.GetReportAsync(search, format, _template);
                    break;
                case "session":
                    file = await _serviceManager.SessionLogService.GetReportAsync(search, format, _template);
                    break;
                case "systemlog":
                    file = await _serviceManager.SystemLogService.GetReportAsync(search, format, _template);
                    break;
                case "interaction":
                    file = await _serviceManager.SystemInteractionLogService.GetReportAsync(search, format, _template);
                    break;
                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {search.pageid}");

            }

            // WriteAllBytes replaces any file of the same name already in temp. A null FileDto
            // from a service fails here, and the failure is reported through the catch.
            System.IO.File.WriteAllBytes(Path.Combine(temp, file.FullName), file.Data);
            // Only the name is returned; the file stays in wwwroot/temp.
            return Json(new EntityResponseDto<string>(file.FullName));

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка формирования файла отчета по справочным данным раздела «Администрирование»!", exc));
        }
    }

#nullable enable
    /// <summary>
    /// Pulls users, filials, posts or departments from the corporate data source into the system.
    /// The action refuses to run unless the configured edition equals the literal "SO UPS".
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> CorporateDataSync(Guid? filialId, string pageId)
    {
        try
        {
            if (_assemblyConfig.Edition != "SO UPS")
                throw new Exception("Операция не доступна для текущей редакции системы");
            // Every page except "filial" needs a non-empty filial id, e.g. "user" with a null or
            // empty id throws, while "filial" with a null id passes. That check is what makes the
            // filialId!.Value calls below hold.
            if (pageId != "filial" && (!filialId.HasValue || filialId == Guid.Empty))
                throw new Exception("Не задан код структурной единицы");
            switch (pageId)
            {
                case "user":
                    await _serviceManager.AdminService.SyncUsersWithCorporateDataAsync(filialId!.Value, currentUserLogin);
                    break;
                case "filial":
                    await _serviceManager.AdminService.SyncFilialsWithCorporateDataAsync( currentUserLogin);
                    break;
                case "post":
                    await _serviceManager.AdminService.SyncPostsWithCorporateDataAsync(filialId!.Value, currentUserLogin);
                    break;
                case "department":
                    await _serviceManager.AdminService.SyncDepartmentsWithCorporateDataAsync(filialId!.Value, currentUserLogin);
                    break;

                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {pageId}");
            }

            // The success object is wrapped in an EntityResponseDto here, unlike the plain
            // SuccessResponseDto the other actions return.
            return Json(new EntityResponseDto<BaseResponseDto>(new SuccessResponseDto()));
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка формирования файла отчета по справочным данным раздела «Администрирование»!", exc));
        }
    }
    /// <summary>
    /// Imports users, departments or posts from an uploaded CSV into one filial. The checks run in
    /// this order: a form with a file, then a filial id, then the extension. Only after those does
    /// the page code get checked, so an unknown page is reported after the upload has been copied.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> ImportData(string pageid, Guid? filialid)
    {
        try
        {
            // Count is checked before Files so that a request without any form fields fails with
            // the message about the file transfer.
            if (Request.Form.Count == 0 || Request.Form.Files.Count == 0)
            {
                throw new Exception("Ошибка передачи файла на сервер");
            }
            // The filial id is required for every import page, so it is checked before the page
            // code.
            if (filialid is null)
            {
                throw new Exception("Не задан код структурной единицы");
            }
            // Only the first uploaded file is used; any others are ignored.
            var FileDialog = Request.Form.Files[0];
            // The extension comes from the client's file name and is compared lower-cased, so
            // ".CSV" is accepted. The file contents are not inspected here.
            var extension = System.IO.Path.GetExtension(FileDialog.FileName);

            //проверяем подходящее ли разрешение
            if (string.IsNullOrEmpty(extension) || extension.ToLower() != ".csv")
                throw new Exception("Загружаемый файл имеет неверное расширение");

            // The whole upload is buffered in memory, and the using block disposes the stream
            // after the service call returns.
            using (var stream = new System.IO.MemoryStream())
            {
                FileDialog.CopyTo(stream);
                switch (pageid)
                {
                    case "user":
                        await _serviceManager.AdminService.ImportUsersAsync(stream, filialid!.Value, currentUserLogin);
                        break;
                    case "department":
                        await _serviceManager.AdminService.ImportDepartmentsAsync(stream, filialid!.Value, currentUserLogin);
                        break;
                    case "post":
                        await _serviceManager.AdminService.ImportPostsAsync(stream, filialid!.Value, currentUserLogin);
                        break;
                    default:
                        throw new Exception($"Некорректно задан код страницы раздела «Администрирование» {pageid}");
                }
            }

            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка импорта справочных данных раздела «Администрирование»!", exc));

        }
    }
    /// <summary>
    /// Produces the CSV import template for users, posts or departments and stores it in
    /// wwwroot/temp, the same way SaveReport does. These services build the file themselves and
    /// need no template folder.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult> DownloadImportTemplate(string pageid)
    {
        try
        {
            FileDto file = null;
            string _rootpath = Path.Combine(_hostingEnvironment.ContentRootPath, "wwwroot");
            var temp = Path.Combine(_rootpath, "temp");
            if (!Directory.Exists(temp))
            {
                throw new DirectoryNotFoundException("Папка хранения временных файлов не найдена. Создайте папку temp в директории wwwroot");
            }
            switch (pageid)
            {

                case "user":
                    file = await _serviceManager.AdminService.GetUserImportTemplateAsync();
                    break;
                case "post":
                    file = await _serviceManager.AdminService.GetPostImportTemplateAsync();
                    break;
                case "department":
                    file = await _serviceManager.AdminService.GetDepartmentImportTemplateAsync();
                    break;
                default:
                    throw new ArgumentException($"Некорректно задан код страницы раздела «Администрирование» {pageid}");
            }

            // As in SaveReport, an existing file of the same name is overwritten, and only the
            // name goes back to the client.
            System.IO.File.WriteAllBytes(Path.Combine(temp, file.FullName), file.Data);
            return Json(new EntityResponseDto<string>(file.FullName));

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка формирования файла шаблона импорта справочных данных раздела «Администрирование»!", exc));
        }
    }

    /// <summary>
    /// Clears one whole log (sessions, system log or interactions) rather than selected records.
    /// DeleteRecords removes chosen entries by id.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> ClearLog(string pageid)
    {
        try
        {
            switch (pageid)
            {
                case "session":
                    await _serviceManager.SessionLogService.ClearAsync(currentUserLogin);
                    break;
                case "systemlog":
                    await _serviceManager.SystemLogService.ClearAsync(currentUserLogin);
                    break;
                case "interaction":
                    await _serviceManager.SystemInteractionLogService.ClearAsync(currentUserLogin);
                    break;
          
                default:
                    throw new Exception($"Некорректно задан код журнала {pageid} раздела «Администрирование»");
            }
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка очистки данных журналов раздела «Администрирование»!", exc));
        }
    }

    /// <summary>
    /// Passes the selected user ids and the acting login to UsersLogoutAsync.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> LogonUsersSessions(Guid[] ids)
    {
        try
        {
            await _serviceManager.AdminService.UsersLogoutAsync(ids, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка завершения активных сессий!", exc));

        }
    }
    /// <summary>
    /// Both arrays go to the service together with the acting login; how ids and roles are paired
    /// is decided there.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> UpdateUsersRoles(Guid[] ids, int[] roles)
    {
        try
        {
            await _serviceManager.AdminService.UpdateUsersRolesAsync(ids, roles, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления ролей пользователей!", exc));

        }
    }
    /// <summary>
    /// Creates a user and then sends the profile-add notification. The order matters because the
    /// notification receives the same object that was just saved.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreateUser(UserProfileSecurityDto user)
    {
        try
        {
            // The id is always assigned on the server, replacing any id sent by the client, so
            // both the insert and the notification see the new value.
            user.Id = Guid.NewGuid();
            await _serviceManager.AdminService.AddUserAsync(user, currentUserLogin);
            await _serviceManager.AlertService.AddNotifyUpdateProfile(NotificationEvent.ProfileAdd, user, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания учётной записи пользователя!", exc));

        }
    }
    /// <summary>
    /// Saves the profile first and notifies after, so a failed update sends no notification, while
    /// a failed notification still leaves the update saved.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> UpdateUser(UserProfileSecurityDto user)
    {
        try
        {
            await _serviceManager.AdminService.UserUpdateAsync(user, currentUserLogin);
            await _serviceManager.AlertService.AddNotifyUpdateProfile(NotificationEvent.ProfileUpdate, user, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления учётной записи пользователя!", exc));

        }
    }
    /// <summary>
    /// Builds a prefilled profile for a new user from the directory. The caller's own login is used
    /// when no name is given.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> GetUserFromAD(string? userName)
    {
        try
        {
            if (string.IsNullOrEmpty(userName))
            {

                // Falls back to the signed-in login. The second check below covers a request that
                // has neither a name nor a current login.
                userName = currentUserLogin;
            }
            if (string.IsNullOrEmpty(userName))
            {
                throw new Exception("Не удалось определить имя пользователя");
            }

            WE.Common.Services.ADService ps = new WE.Common.Services.ADService();
            // A lookup that finds nobody throws, and the catch turns it into an error response.
            ADUser? user = ps.FindOne(userName);
            if (user == null)
            {
                throw new Exception($"Запись не найдена");
            }
            int? nextUserNumber = null;
            Guid? filialId = null;
            var filialName = "";
            // The filial is first matched by the directory company name, e.g. a CompayName that
            // matches a filial gives its id and that name.
            if (!string.IsNullOrEmpty(user.CompayName))
            {
                filialName = user.CompayName;
                filialId = await _serviceManager.AdminService.GetFilialId(filialName);
            }
      
            // When there is no company name, or no match (null or Guid.Empty), the filial that has
            // access to system data is used instead. If that lookup also fails, filialId stays
            // null and filialName keeps the unmatched company name or stays empty.
            if (!filialId.HasValue || filialId == Guid.Empty)
            {
                var resultFilial = await _serviceManager.AdminService.GetFilialHavingAccessSystemDataAsync();
                if (resultFilial.Result == ResponseResultType.Ok && resultFilial.Data != null)
                {
                    filialName = resultFilial.Data.Name;
                    filialId = resultFilial.Data.Id;
                }
            }
            // The number is requested even when filialId is null. A non-Ok result or a null value
            // leaves nextUserNumber as null in the profile.
            var resultNextUserNumber = await _serviceManager.AdminService.GetNextUserNumberAsync(filialId);
            if (resultNextUserNumber.Result == ResponseResultType.Ok)
            {
                if (resultNextUserNumber.Data.HasValue)
                {
                    nextUserNumber = resultNextUserNumber.Data.Value;
                }
                           

            }
            // The full name is "Surname GivenName" with one space, and the suggested role is
            // always Roles.User.
            return Json(new EntityResponseDto<UserProfileDto>(new UserProfileDto(nextUserNumber, $"{user.Surname} {user.GivenName}", user.WinLogin, user.EmailAddress, WE.Domain.Core.Enums.Roles.User, filialId, filialName)));
        }
        catch (Exception exc)
        {
            // userName here may already be the current login that replaced an empty request value.
            return Json(new ErrorResponseDto($"Ошибка получения учётной записи пользователя {userName}!", exc));
        }
    }
    /// <summary>
    /// Returns the service result directly, so its success or error shape is decided by
    /// AdminService.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> GetFilialTree()
    {
        try
        {
            var result = await _serviceManager.AdminService.GetFilialTreeAsync();
            return Json(result);
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения дерева структурных единиц!", exc));

        }
    }
    /// <summary>
    /// The filial is passed to the service as bound from the form, and no id is assigned here,
    /// unlike CreateUser.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreateFilial(FilialDto filial)
    {
        try
        {
            await _serviceManager.AdminService.AddFilialAsync(filial, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания структурной единицы!", exc));
        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateFilial(FilialDto filial)
    {
        try
        {
            await _serviceManager.AdminService.UpdateFilialAsync(filial, currentUserLogin);
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления структурной единицы!", exc));

        }
    }
    /// <summary>
    /// Only the first id is deleted; any further ids in the array are ignored. An empty array is
    /// refused before the service is called.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> DeleteFilial(Guid[] ids)
    {
        try
        {
            if (ids.Length == 0)
            {
                throw new Exception("Полученный список ключей пуст");
            }
            await _serviceManager.AdminService.DeleteFilialAsync(ids[0], currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка удаления структурной единицы!", exc));

        }
    }
    /// <summary>
    /// Posts are created without a notification, unlike users.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreatePost(PostDto post)
    {
        try
        {
            await _serviceManager.AdminService.AddPostAsync(post, currentUserLogin);

            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания должности!", exc));

        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdatePost(PostDto post)
    {
        try
        {
            await _serviceManager.AdminService.UpdatePostAsync(post, currentUserLogin);
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления должности!", exc));

        }
    }
    /// <summary>
    /// Departments are created the same way as posts, through AdminService with the acting login.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreateDepartment(DepartmentDto department)
    {
        try
        {
            await _serviceManager.AdminService.AddDepartmentAsync(department, currentUserLogin);

            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания подразделения!", exc));

        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateDepartment(DepartmentDto department)
    {
        try
        {
            await _serviceManager.AdminService.UpdateDepartmentAsync(department, currentUserLogin);
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления подразделения!", exc));

        }
    }

    /// <summary>
    /// DebConfig records are created through SettingService rather than AdminService.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreateDebConfig(DebConfigDto debConfig)
    {
        try
        {
            await _serviceManager.SettingService.AddDebConfigAsync(debConfig, currentUserLogin);
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания конфигурации ИУС «ДЭБ»!", exc));

        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateDebConfig(DebConfigDto debConfig)
    {
        try
        {
            await _serviceManager.SettingService.UpdateDebConfigAsync(debConfig, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления конфигурации ИУС «ДЭБ»!", exc));

        }
    }

    /// <summary>
    /// API access parameters go through ApiSettingService, which also serves the "webexpconfig"
    /// page in the grid, lookup and delete actions.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> CreateWebExpConfig(AssemblyGlobalConfigDto config)
    {
        try
        {
            await _serviceManager.ApiSettingService.CreateAsync(config, currentUserLogin);
            return Json(new SuccessResponseDto());

        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка создания параметра доступа к API Системы!", exc));

        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateWebExpConfig(AssemblyGlobalConfigDto config)
    {
        try
        {
            await _serviceManager.ApiSettingService.UpdateAsync(config, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления параметра доступа к API Системы!", exc));

        }
    }

    /// <summary>
    /// Alert templates can only be updated here; there is no create action for them.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> UpdateAlertTemplate(AlertTemplateDto alertTemplate)
    {
        try
        {
            await _serviceManager.AlertService.UpdateAlertTemplateAsync(alertTemplate, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления шаблона оповещения!", exc));

        }
    }

    /// <summary>
    /// Sends a fixed test message to one address to check the mail settings.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> MailTesting(string EmailTo)
    {
        try
        {
            bool isEmail = Regex.IsMatch(EmailTo ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            if (string.IsNullOrWhiteSpace(EmailTo) || !isEmail)
            {
                throw new Exception("Некорректный формат адреса электронной почты");
            }
            // The recipient list holds only the validated address; the last argument is passed as
            // null.
            await _serviceManager.AlertService.SendMail("Тестовое письмо", "Hello, world!!!", new List<string> { EmailTo }, null);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка в процессе отправки тестового сообщения!", exc));

        }
    }
    /// <summary>
    /// Each settings section has its own update action, and all of them pass the acting login to
    /// SettingService.
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> UpdateGeneralSettings(GeneralSettingDto programStg)
    {
        try
        {
            await _serviceManager.SettingService.UpdateGeneralSettingAsync(programStg, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления основных настроек системы!", exc));
        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateStorageSettings(StorageSettingDto storageStg)
    {
        try
        {
            await _serviceManager.SettingService.UpdateStorageSettingAsync(storageStg, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления настроек времени хранения данных!", exc));
        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateQuestionOnUpdatingAlertSettings(QuestionOnUpdatingAlertSettingDto setting)
    {
        try
        {
            await _serviceManager.SettingService.UpdateQuestionOnUpdatingAlertSettingAsync(setting, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления настроек оповещений о проверке тестовых заданий!", exc));
        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateRspConfig(RspConfigDto rspConfig)
    {
        try
        {
            await _serviceManager.SettingService.UpdateRspConfigAsync(rspConfig, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления настроек API ИУС «РСП»!", exc));

        }
    }

    [HttpPost]
    public async Task<JsonResult> UpdateDirectoryServiceSettings(DirectoryServiceConfigDto config)
    {
        try
        {
            await _serviceManager.SettingService.UpdateDirectoryServiceConfigAsync(config, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления настроек синхронизации учетных данных со Службой каталогов!", exc));

        }
    }

    [HttpPost]
    public async Task<JsonResult> UpdateCsZupConfig(CsZupConfigDto csZupConfig)
    {
        try
        {
            await _serviceManager.SettingService.UpdateCsZupConfigAsync(csZupConfig, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления настроек API ЦС «ЗУП»!", exc));

        }
    }
    [HttpPost]
    public async Task<JsonResult> UpdateSmtpConfig(SmtpConfigDto smtpConfig)
    {
        try
        {
            await _serviceManager.SettingService.UpdateSmtpConfigAsync(smtpConfig, currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка обновления конфигурации Smtp сервера!", exc));
        }
    }
    /// <summary>
    /// Tests the connection with the settings already saved; nothing from the request is used.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> TestZupApiSettings()
    {
        try
        {
            await _serviceManager.SettingService.TestZupConnectionAsync(currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка тестового подключения к API ЦС «ЗУП»!", exc));
        }
    }
    /// <summary>
    /// Like the ZUP test, this takes no input and reports only success or the exception raised by
    /// the service.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> TestRspApiSettings()
    {
        try
        {
            await _serviceManager.SettingService.TestRspConnectionAsync(currentUserLogin);
            return Json(new SuccessResponseDto());
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка тестового подключения к API ИУС «РСП»!", exc));
        }
    }
    /// <summary>
    /// Returns one settings section chosen by actid. Each case returns the service's response
    /// object as is.
    /// </summary>
    [HttpGet]
    public async Task<JsonResult> GetSettings(string actid)
    {
        try
        {
            switch (actid)
            {

                case "general":
                    return Json(await _serviceManager.SettingService.GetGeneralSettingAsync());
                case "rsp":
                    return Json(await _serviceManager.SettingService.GetRspConfigAsync());
                case "cszup":
                    return Json(await _serviceManager.SettingService.GetCsZupConfigAsync());
                case "storage":
                    return Json(await _serviceManager.SettingService.GetStorageSettingAsync());
                case "email":
                    return Json(await _serviceManager.SettingService.GetSmtpConfigAsync());
                case "question":
                    return Json(await _serviceManager.SettingService.GetQuestionOnUpdatingAlertSettingAsync());
                case "license":
                    // Only the license lookup needs the content root path, which is passed to the
                    // service.
                    return Json(await _serviceManager.SettingService.GetLicenseAsync(_hostingEnvironment.ContentRootPath));
                case "directoryservice":
                    return Json(await _serviceManager.SettingService.GetDirectoryServiceConfigAsync());
                default:
                    // This throws a plain Exception rather than ArgumentException, but the catch
                    // below handles both the same way.
                    throw new Exception($"Некорректно задан код настройки системы {actid} раздела «Администрирование»");
            }
        }
        catch (Exception exc)
        {
            return Json(new ErrorResponseDto("Ошибка получения настроек системы раздела «Администрирование»!", exc));
        }
    }
}
