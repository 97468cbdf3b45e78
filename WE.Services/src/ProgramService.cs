/*
 * Loads startup information for the web client, decides whether a host address may reach testing
 * for a filial, and returns enum value lists by name. MainAsync reads the system setting and the
 * filial with system-data access, maps both into a SystemDto, rejects a version mismatch, then
 * attaches the user's profile and a cache-clear flag or logs an unknown user.
 * AccessToTestingByIPAllowed matches the address against a semicolon-separated list of exact
 * addresses and wildcard patterns. Each public method logs any exception through the system log
 * repository and rethrows it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using WE.Common.Asop;
using WE.Common.Extensions;
using WE.Data.Models;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using static WE.Common.Extensions.Enums;

namespace WE.Services
{
    internal sealed class ProgramService : IProgramService
    {
        private readonly IRepositoryManager _repositoryManager;

        public ProgramService(IRepositoryManager repositoryManager)
        {
            // Failing here at construction means no later call has to check the repository manager
            // for null.
            _repositoryManager = repositoryManager ?? throw new ArgumentNullException("repositoryManager");
        }

        public async Task<SystemDto> MainAsync(string curUserName, string hostAddress)
        {
            try
            {
                // This check runs before any repository call, so a missing user name never touches
                // the database; the exception is still logged by the catch below.
                if (string.IsNullOrWhiteSpace(curUserName))
                    throw new Exception("Не удалось определить имя пользователя. Выполните настройку проверки подлинности веб-узла IIS. Закройте все окна браузера и повторите попытку");

                var aboutProgram = await _repositoryManager.SystemSettingRepository.GetSettingAsync();
                if (aboutProgram == null) throw new Exception("Не удалось загрузить информацию о программе. Проверьте параметры соединения с базой данных и перезапустите программу");

                var curFilial = await _repositoryManager.FilialRepository.GetFilialHavingAccessSystemDataAsync();
                if (curFilial == null) throw new Exception("Не удалось определить структурную единицу, имеющую права на доступ к системным данным. Выполните настройку справочника «Структурные единицы» или обратитесь к разработчику программного обеспечения");

                var progInfo = new SystemDto(ServiceMapper.Mapper.Map<NameDto>(curFilial), ServiceMapper.Mapper.Map<GeneralSettingDto>(aboutProgram));
                // VersionSoftware is read from the mapped DTO while VersionDb comes from the raw
                // setting, so any difference between them stops the startup.
                if (aboutProgram.VersionDb != progInfo.VersionSoftware)
                    throw new Exception($"Версия программы {progInfo.VersionSoftware} не соответствует версии базы данных {aboutProgram.VersionDb}. Выполните обновление базы данных или обратитесь к разработчику программного обеспечения");

                var curUserProfile = await _repositoryManager.UserRepository.GetUserProfileAsync(curUserName);
                // An unregistered user does not throw: CurUserProfile stays unset, a warning is
                // logged under the WebClient subsystem, and the DTO is still returned.
                if (curUserProfile != null)
                {
                    progInfo.CurUserProfile = ServiceMapper.Mapper.Map<UserProfileDto>(curUserProfile);
                    // The session log update returns a nullable value; only when it is present is
                    // the cache-clear flag computed, otherwise NeedClearCache keeps its default.
                    var lastUpdatedCache = await _repositoryManager.SessionLogRepository.UpdateAsync(curUserName, progInfo.CurUserProfile.Name, hostAddress);

                    if (lastUpdatedCache != null)
                    {
                        // An unparsable release date becomes DateTime.MinValue, and since no value
                        // compares earlier than MinValue, the flag then ends up false.
                        if (!DateTime.TryParse(progInfo.DateOfRelease, out var releaseDate))
                            releaseDate = DateTime.MinValue;
                        else 
                            releaseDate = releaseDate.ToUniversalTime();

                        // The flag is true only when the stored value is strictly earlier than the
                        // release date; an equal value gives false.
                        progInfo.NeedClearCache = DateTime.Compare((DateTime)lastUpdatedCache, releaseDate) < 0;
                    }
                }
                else
                    await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebClient, OperationType.Read, DebugLevel.WARN, "Авторизация пользователя", new Exception("Попытка входа в систему незарегистрированного пользователя: " + curUserName + "; Ip: " + hostAddress), curUserName);

                return progInfo;
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read, DebugLevel.ERROR, "Получение данных о программе", ex, curUserName);
                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        public async Task<bool> AccessToTestingByIPAllowed(Guid filialId, string hostAddress, string? curUserName)
        {
            try
            {
                var ipRestrictions = await _repositoryManager.FilialRepository.GetIPAccessToTestingAsync(filialId);
                // An empty restriction list for the filial denies every address rather than
                // allowing all.
                if (string.IsNullOrEmpty(ipRestrictions)) return false;
                if (string.IsNullOrEmpty(hostAddress)) return false;

                // Lowercasing both sides makes matching case-insensitive; only the whole list is
                // trimmed, and each entry is used exactly as split.
                ipRestrictions = ipRestrictions.Trim().ToLower();
                hostAddress = hostAddress.ToLower();

                foreach (var item in ipRestrictions.Split(';'))
                {
                    // A literal "*.*.*.*" entry allows any address, including ones that are not
                    // dotted.
                    if (item == hostAddress || item == "*.*.*.*") return true;
                    if (item.Contains('*'))
                    {
                        var result = true;
                        var netMask = item.Split('.');
                        var hostAddr = hostAddress.Split('.');
                        for (var i = 0; i < netMask.Length; i++)
                        {
                            // A pattern with more segments than the address cannot match, for
                            // example "10.*.*" against "10.2".
                            if (i >= hostAddr.Length)
                            {
                                result = false;
                                break;
                            }
                            // Only a segment that is exactly "*" is a wildcard; a segment such as
                            // "1*" must equal the address segment literally.
                            if (netMask[i] == "*") continue;
                            if (netMask[i] == hostAddr[i]) continue;
                            result = false;
                            break;
                        }

                        // A failed wildcard entry does not end the search; the loop moves on to
                        // the next entry.
                        if (result) return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebApi, OperationType.Read,
                    DebugLevel.ERROR, "Получение информации о доступе по IP", ex, curUserName);
                throw;
            }
        }

        /// <summary>
        /// The name is matched case-sensitively against a fixed set of keys, each choosing one enum
        /// type for ToKeyTextPair.
        /// </summary>
        public async Task<EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>> GetEnums(string name)
        {
            try
            {
                var result = name switch
                {
                    "alertCategory" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<NotificationCategory>()),
                    "alertEvent" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<NotificationEvent>()),
                    "controlMethods" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<ControlComponents>()),
                    "examRecordingType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<ControlRecordingType>()),
                    "rspTypeTesting" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<RspControlType>()),
                    "assessmentType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<AssessmentType>()),
                    "evaluationSystem" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<EvaluationSystem>()),
                    "roles" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<Roles>()),
                    "componentType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<ComponentType>()),
                    "questType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<QuestionType>()),
                    "days" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<Days>()),
                    "sequenceTestItem" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<SequenceTestItemType>()),
                    "trainingForm" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<CourseAssignment>()),
                    "controlType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<ControlType>()),
                    "markupType" => new EntityResponseDto<IReadOnlyList<KeyTextPair<int>>>(ToKeyTextPair<WE.Common.Asop.Enums.MarkupType>()),
                    _ => throw new Exception("Некорректно задано имя перечисления " + name),
                };
                return result;
            }
            catch (Exception ex)
            {
                // No user name is passed to this method, so the log entry is written with a null
                // user.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read,
                    DebugLevel.ERROR, "Получение перечисления", ex, null);
                throw;
            }
        }
    }
}
