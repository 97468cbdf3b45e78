/*
 * Serves two JSON endpoints for the home page. One returns the lines of an update-notes file kept
 * in the content root, and the other returns the current user's news feed from the alert service.
 * Both catch any exception and return it wrapped in an error DTO through Json(), so a client must
 * look at the payload, not the HTTP status, to detect a failure.
 */
using global::System;
using global::System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace WE.Site.Home.Controllers
{    
    public class HomeController : WE.Site.Controllers.BaseController
    {        
        public HomeController(
           IServiceManager serviceManager, 
           IWebHostEnvironment hostingEnvironment,
           IOptions<AssemblyConfigDto> options) : 
            base(serviceManager, hostingEnvironment, options)
        {
            
        }

        [HttpGet]
        public async Task<ActionResult> GetWhatNewInfo()       
        {
            try
            {
                // The file sits in the content root itself, not under wwwroot: a content root of
                // /app gives /app/we.info.
                var filePath = Path.Combine(_hostingEnvironment.ContentRootPath, "we.info");
                if (!System.IO.File.Exists(filePath))
                {
                    return Json(new ErrorResponseDto("Файл не найден", "Файл сведений об обновлениях cистемы не найден: " + filePath));
                }

                // An empty file yields an empty array, which is still returned as a normal success
                // response.
                string[] lines = await System.IO.File.ReadAllLinesAsync(filePath);

                return Json(new EntityResponseDto<string[]>(lines));
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения сведений об обновлениях cистемы!", ex));
            }
        }


        [HttpPost]
        public async Task<JsonResult> GetNews([FromBody] JsonElement el)
        {
            try
            {
                // The raw body text is re-parsed with Newtonsoft into the shared search DTO. Only
                // filialid, search_param and search_data are used here, together with the
                // inherited current user login.
                var filter = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                var response = await _serviceManager.AlertService.GetUserRssAsync(
                    filter.filialid, filter.search_param, filter.search_data, currentUserLogin);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения ленты новостей!", ex));
            }
        }
    }
}
