/*
 * Provides the shared base for the site's authorized MVC controllers: it holds the injected
 * services, resolves the current login and client IP, and renders the home page through one Index
 * action. Index loads program info for the user and sends users without a profile to registration.
 * It may then grant administrator rights by filial and IP, checks the page's required roles and
 * staleness, and shows an error view on any exception. Subclasses adjust Index by overriding
 * AccessRules and IsPageOutOfDate. The GetPropertyFromBody helpers read typed values from a raw
 * JSON body with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using WE.Common;
using WE.Data.Models;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace WE.Site.Controllers
{
    /// <summary>
    /// Derived controllers inherit this requirement, so Index and GetEnums need an authenticated
    /// user.
    /// </summary>
    [Authorize]
    public abstract class BaseController: Controller
    {
        protected readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _hostingEnvironment;
        protected readonly IServiceManager _serviceManager;
        protected readonly AssemblyConfigDto _assemblyConfig;

        public BaseController(IServiceManager serviceManager, Microsoft.AspNetCore.Hosting.IWebHostEnvironment hostingEnvironment, IOptions<AssemblyConfigDto> assemblyConfig)
        {
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _hostingEnvironment = hostingEnvironment ?? throw new ArgumentNullException(nameof(hostingEnvironment));
            // Only the bound options value is kept; its Edition is stamped onto each rendered home
            // page.
            _assemblyConfig = assemblyConfig.Value;
        }
        
        #region props

        /// <summary>
        /// Roles the page demands. The default, Roles.User, turns the role check in Index off; with
        /// combined flags, any one flag present in the profile grants access.
        /// </summary>
        protected virtual Roles AccessRules => Roles.User;

        /// <summary>
        /// The identity name, lower-cased; together with hostAddress it is passed to the program
        /// service calls in Index.
        /// </summary>
        public string currentUserLogin => HttpContext?.User.Identity.Name.ToLower();
        public string hostAddress => HttpContext?.Connection.RemoteIpAddress?.ToString();

        #endregion

        #region actions

        [HttpGet]
        public virtual async Task<IActionResult> Index(string pageid)
        {
            try
            {
                if (!string.IsNullOrEmpty(pageid))
                    ViewBag.PageId = pageid;

                var progInfo = await _serviceManager.ProgramService.MainAsync(currentUserLogin,hostAddress);
                // When MainAsync returns no CurUserProfile, the registration view gets the same
                // model, and no role or staleness checks run.
                if (progInfo.CurUserProfile == null)
                {
                    return View("~/Views/Registration.cshtml", progInfo);
                }

                // A non-administrator with a filial becomes Administrator for this request when
                // the service allows testing access from their IP. The flag is set on the loaded
                // model before the role check below, so it also counts toward AccessRules.
                if ((progInfo.CurUserProfile.Roles & Roles.Administrator) == 0 && progInfo.CurUserProfile.FilialId.HasValue && await _serviceManager.ProgramService.AccessToTestingByIPAllowed(progInfo.CurUserProfile.FilialId.Value, hostAddress, currentUserLogin))
                {
                    progInfo.CurUserProfile.Roles |= Roles.Administrator;
                }

                // The role check applies only when controltype is absent or is 3, 4 or 5; any
                // other value, such as 1, skips it. With AccessRules = Administrator and a profile
                // holding only User, an empty controltype throws and the error view is shown.
                var ct = HttpContext.Request.Query["controltype"].ToString();
                if (AccessRules != Roles.User)
                {
                    if (string.IsNullOrEmpty(ct) || ct == "3" || ct == "4" || ct == "5")
                    {
                        if ((AccessRules & progInfo.CurUserProfile.Roles) == 0)
                        {
                            throw new Exception("У вас нет прав доступа к запрашиваемой странице");
                        }
                    }
                }

                // This runs after the access check, so a user without rights sees the access
                // message rather than the staleness one.
                if (IsPageOutOfDate())
                {
                    throw new Exception("Запрашиваемая страница устарела");
                }

                progInfo.Edition = _assemblyConfig.Edition;
                return View("~/Views/Home.cshtml", progInfo);
            }
            catch (Exception ex)
            {
                // Every failure above ends here, including the access and staleness exceptions
                // thrown on purpose, wrapped in ErrorResponseDto.
                return View("~/Views/Shared/_Error.cshtml", new ErrorResponseDto("Ошибка при попытке входа в систему!", ex));
            }
        }

        #endregion

        /// <summary>
        /// Base pages never expire; overrides can delegate to IsPageOutOfTimeStamp.
        /// </summary>
        protected virtual bool IsPageOutOfDate()
        {
            return false;
        }

        /// <summary>
        /// Reads the query value as milliseconds since the Unix epoch and returns true once it is
        /// at least countHours old. A missing value counts as current, an unparsable one as stale.
        /// Example: a tstamp 90 minutes before now with countHours 1 gives diff 1.5 hours, so true;
        /// 30 minutes gives false.
        /// </summary>
        protected bool IsPageOutOfTimeStamp(string nameParam = "tstamp", double countHours = 1)
        {
            var tStamp = HttpContext.Request.Query[nameParam].ToString();

            if (string.IsNullOrEmpty(tStamp)) return false;

            if (!double.TryParse(tStamp, out var unixTimeStamp))
                return true;

            DateTime dTimeStamp = new DateTime(1970, 1, 1).AddMilliseconds(unixTimeStamp);

            TimeSpan diff = DateTime.UtcNow - dTimeStamp;

            if (diff.TotalHours >= countHours)
                return true;

            return false;
        }

        /// <summary>
        /// On failure this still returns a JSON result, carrying ErrorResponseDto instead of the
        /// enum data, so callers must inspect the body.
        /// </summary>
        public async Task<JsonResult> GetEnums(string name)
        {
            try
            {
                var result = await _serviceManager.ProgramService.GetEnums(name);
                return Json(result);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto($"Ошибка получения перечисления {name}!", ex));
            }
        }

        /// <summary>
        /// Returns null when the property is missing or holds JSON null; otherwise the property's
        /// raw JSON is parsed into T.
        /// </summary>
        protected T? GetPropertyFromBody<T>(JsonElement element, string propertyName) where T : struct
        {
            if (element.TryGetProperty(propertyName, out JsonElement foundElement))
            {
                return JsonConvert.DeserializeObject<T?>(foundElement.GetRawText());
            }

            return default;
        }

        protected string GetPropertyFromBody(JsonElement element, string propertyName)
        {
            if (element.TryGetProperty(propertyName, out JsonElement foundElement))
            {
                return JsonConvert.DeserializeObject<string>(foundElement.GetRawText());
            }
            return null;
        }

        /// <summary>
        /// A missing property yields an empty list rather than null, so callers can iterate without
        /// a null check.
        /// </summary>
        protected List<T> GetArrayPropertyFromBody<T>(JsonElement element, string propertyName) where T: struct
        {
            if (element.TryGetProperty(propertyName, out JsonElement foundElement))
            {
                return JsonConvert.DeserializeObject<List<T>>(foundElement.GetRawText());
            }
            return new List<T>();
        }
    }
}
