/*
 * Exposes a versioned JSON API under api/v{version}, with every action mapped to version 1.0, and
 * forwards each POST to IApiService. Each action reads a JSON body and a clientSecret header,
 * passes them together with the caller's TaskId to the service, and wraps the result in
 * ApiResponseDto with the same TaskId and Result Ok. Failures are caught per action and returned
 * with status 200 and an ErrorResponseDto body. Callers therefore tell success from failure by the
 * body, not by the status code. The controller keeps no state beyond the injected service.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Contracts.api;
using WE.Services.Interfaces.Api;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace WE.Site.Controllers
{
    /// <summary>
    /// ApiController answers 400 on its own when the body fails model binding, so those requests
    /// never reach the catch blocks below. This class does not derive from BaseController, so that
    /// class's Authorize attribute does not apply here.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}")]
    public class WebApiController : ControllerBase
    {
        /// <summary>
        /// Shared by all actions; each call also receives the clientSecret header unchanged.
        /// </summary>
        protected readonly IApiService _apiService;

        public WebApiController(IApiService apiService)
        {
            _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
        }

        #region methods

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("test")]
        public async Task<IActionResult> TestingAsync([FromBody] RequestTaskDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                await _apiService.TestingApiAsync(dto.TaskId, clientSecret);
                return Ok(new ApiResponseDto<string>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok
                }); 

            }
            catch (Exception ex)
            {
                // Ok is used even on failure, so the error body arrives with status 200; every
                // action below follows the same pattern.
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("getprotocol")]
        public async Task<IActionResult> GetProtocolByIdAsync([FromBody] RequestByIdDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                // The service call is awaited inside the initializer, so an exception from it
                // skips the success response and lands in the catch.
                return Ok(new ApiResponseDto<ProtocolHeaderDto>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok,
                    Data = await _apiService.GetProtocolByIdAsync(dto.Id, dto.TaskId, clientSecret)
                });

            }
            catch (Exception ex)
            {
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("getprotocols")]
        public async Task<IActionResult> GetProtocolsAsync([FromBody] RequestProtocolsDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                // The organizational id, name filter, course and period bounds go to the service
                // as given; this controller applies no defaults or range checks.
                return Ok(new ApiResponseDto<IReadOnlyList<ProtocolTableDto>>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok,
                    Data = await _apiService.GetProtocolsAsync(dto.OrganizationalId, dto.Fio, dto.Course, dto.PeriodStart, dto.PeriodEnd, dto.TaskId, clientSecret)
                });

            }
            catch (Exception ex)
            {
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("getfilials")]
        public async Task<IActionResult> GetFilialsAsync([FromBody] RequestTaskDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                // RequestTaskDto here supplies only TaskId, as in TestingAsync.
                return Ok(new ApiResponseDto<IReadOnlyList<FilialDto>>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok,
                    Data = await _apiService.GetFilialsAsync(dto.TaskId, clientSecret)
                });

            }
            catch (Exception ex)
            {
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("getcourses")]
        public async Task<IActionResult> GetCoursesAsync([FromBody] RequestByNameDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                // Courses and documents both take RequestByNameDto, filtering by organizational id
                // and name.
                return Ok(new ApiResponseDto<IReadOnlyList<CourseTableDto>>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok,
                    Data = await _apiService.GetCoursesAsync(dto.OrganizationalId, dto.Name, dto.TaskId, clientSecret)
                });

            }
            catch (Exception ex)
            {
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        [HttpPost]
        [MapToApiVersion("1.0")]
        [Route("getdocuments")]
        public async Task<IActionResult> GetDocumentsAsync([FromBody] RequestByNameDto dto, [FromHeader] string clientSecret)
        {
            try
            {
                return Ok(new ApiResponseDto<IReadOnlyList<DocumentTableDto>>
                {
                    TaskId = dto.TaskId,
                    Result = ResponseResultType.Ok,
                    Data = await _apiService.GetDocumentsAsync(dto.OrganizationalId, dto.Name, dto.TaskId, clientSecret)
                });

            }
            catch (Exception ex)
            {
                return Ok(new ErrorResponseDto("Ошибка вызова API Системы!", ex));
            }
        }

        #endregion
    }
}
