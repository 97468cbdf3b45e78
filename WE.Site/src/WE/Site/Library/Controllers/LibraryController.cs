/*
 * Exposes the public electronic library over JSON: the section tree for an optional branch id,
 * plus document listings and autocomplete records filtered by a search DTO and a section id. Both
 * POST actions read the body twice, once as the whole filter and once for the extra sectionid key.
 * They accept only the page codes gsearch and catalog, which share one branch. Every failure,
 * including an unknown page code, is caught and returned as an error DTO rather than thrown.
 */
using global::System;
using global::System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;

namespace WE.Site.Library.Controllers
{    
    public class LibraryController : WE.Site.Controllers.BaseController
    {
        public LibraryController(
           IServiceManager serviceManager, 
           IWebHostEnvironment hostingEnvironment,
           IOptions<AssemblyConfigDto> options) : 
            base(serviceManager, hostingEnvironment, options)
        {

        }

        [HttpGet]
        public async Task<JsonResult> GetPublicSectionTree(Guid? filialId)
        {
            try
            {
                // A null filialId is passed to the designer service unchanged.
                var response = await _serviceManager.DesignerService.GetPublicSectionTreeAsync(filialId);
                return Json(response);
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения дерева разделов электронной библиотеки!", ex));
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetPublicDocuments([FromBody] JsonElement el)
        {
            try
            {
                var criteria = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // The match is exact and case-sensitive, so a null or unexpected pageid such as
                // "Catalog" reaches default. The exception thrown there is caught below and turned
                // into the error response.
                switch (criteria.pageid)
                {
                    case "gsearch":
                    case "catalog":
                        {
                            // sectionid is read from the same JSON element by the inherited
                            // helper, separately from the deserialization into the filter.
                            var sectionId = this.GetPropertyFromBody<Guid>(el, "sectionid");

                            var response = await _serviceManager.DesignerService
                                .GetPublicDocumentsAsync(criteria, sectionId, currentUserLogin);
                            return Json(response);
                        }                       
                    default:
                        throw new Exception("Некорректно задан код страницы справочника пользователя " + criteria.pageid);                        
                }                
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения общедоступных документов электронной библиотеки!", ex));
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetAutocompleteRecords([FromBody] JsonElement el)
        {
            try
            {
                var criteria = JsonConvert.DeserializeObject<SearchTableDto>(el.GetRawText());
                // Uses the same page codes and section lookup as GetPublicDocuments, but asks the
                // service for autocomplete records instead of documents.
                switch (criteria.pageid)
                {
                    case "gsearch":
                    case "catalog":
                        {
                            var sectionId = this.GetPropertyFromBody<Guid>(el, "sectionid");

                            var response = await _serviceManager.DesignerService
                                .GetPublicDocumentAutocompleteRecordsAsync(criteria, sectionId, currentUserLogin);
                            return Json(response);
                        }                      
                    default:
                        throw new Exception("Некорректно задан код страницы справочника пользователя " + criteria.pageid);                        
                }                
            }
            catch (Exception ex)
            {
                return Json(new ErrorResponseDto("Ошибка получения записей справочника пользователя!", ex));
            }
        }
    }
}
