/*
 * Reads and updates system settings and the connection settings for external systems; every
 * failure is written to the system log and then rethrown. Scalar settings come from
 * SystemSettingRepository. Reads map one settings model to different DTOs. Updates load every
 * setting row, change only rows whose key matches and whose stored text differs, stamp them with
 * one shared UTC time, and save just the stamped rows. Connection settings live in
 * InteractionSettingRepository, keyed by external system type. RSP, ZUP, directory service and
 * SMTP are replaced by deleting by type and then adding. DEB configurations are per filial and are
 * listed, paged and exported through shared predicate builders. Writes and connection tests first
 * check the caller's rights through UserRepository.GetRightsToEditSystemDataAsync.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using WE.Common;
using WE.Common.Extensions;
using WE.Common.Security;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Settings;
using WE.Services.Interfaces.License;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.ICorporateReferenceInteraction.Models;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services.Settings
{
    /// <summary>
    /// Сервис по работе с настройками системы
    /// </summary>
    internal sealed class SettingService : ISettingService
    {
        #region Services

        /// <summary>
        /// Менеджер репозиториев
        /// </summary>
        private readonly IRepositoryManager _repositoryManager;

        /// <summary>
        /// Генератор отчетов
        /// </summary>
        private readonly IReportGenerator _reportGenerator;

        /// <summary>
        /// Сервис работы с лицензией
        /// </summary>
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Сервис взаимодейтвия с ИУС "Хранилище протоколов"
        /// </summary>
        private readonly IProtocolStorageInteractionService _protocolStorageInteractionService;

        /// <summary>
        /// Сервис взаимодейтвия с ИУС "Корпоративный справочник"
        /// </summary>
        private readonly ICorporateReferenceInteractionService _corporateReferenceInteractionService;

        #endregion

        /// <summary>
        /// Receives every collaborator by injection. The license, report and interaction services
        /// are each used by only a few methods, while the repository manager is used everywhere,
        /// including every catch block.
        /// </summary>
        public SettingService(IRepositoryManager repositoryManager, IReportGenerator reportGenerator, ILicenseService licenseService, IProtocolStorageInteractionService protocolStorageInteractionService,
            ICorporateReferenceInteractionService corporateReferenceInteractionService)
        {
            // Each dependency is null-checked and throws ArgumentNullException with the parameter
            // name, so a missing registration fails when the service is built, not at the first
            // call that needs it.
            _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
            _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _protocolStorageInteractionService = protocolStorageInteractionService ?? throw new ArgumentNullException(nameof(protocolStorageInteractionService));
            _corporateReferenceInteractionService = corporateReferenceInteractionService ?? throw new ArgumentNullException(nameof(corporateReferenceInteractionService));
        }

        #region General configuration

        /// <summary>
        /// Получить информацию о лицензии
        /// </summary>
        /// <returns>Вся информация, находящаяся в лицензионном файле</returns>
        public async Task<EntityResponseDto<LicenseDto>> GetLicenseAsync(string currentDirectory)
        {
            // Any failure, including the missing-license case below, is written to the system log
            // and then rethrown with a bare throw, so the caller still gets the original exception
            // and stack trace.
            try
            {
                // The license is read synchronously from the given directory. The method is async
                // only because of the logging call in the catch.
                var domainModel = _licenseService.GetLicense(currentDirectory);
                // A null result is turned into an exception so that it takes the same
                // log-and-rethrow path as a read error.
                if (domainModel == null)
                    throw new Exception("Лицензионный файл отсутствует или имеет недопустимый формат");

                // The shared static ServiceMapper.Mapper converts the domain license into the DTO,
                // wrapped in the common entity response.
                return new EntityResponseDto<LicenseDto>(ServiceMapper.Mapper.Map<LicenseDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение информации о лицензии", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить основные настройки системы
        /// </summary>
        /// <returns>Основные настройки системы</returns>
        public async Task<EntityResponseDto<GeneralSettingDto>> GetGeneralSettingAsync()
        {
            // The same try/catch shape as the other read methods: the read is attempted, and any
            // exception is logged under Common/Read and rethrown.
            try
            {
                // GetSettingAsync returns one settings model. GetStorageSettingAsync and
                // GetQuestionOnUpdatingAlertSettingAsync read the same model; only the DTO type in
                // the mapping differs.
                var domainModel = await _repositoryManager.SystemSettingRepository.GetSettingAsync();
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<GeneralSettingDto>(ServiceMapper.Mapper.Map<GeneralSettingDto>(domainModel));
            }
            catch (Exception exp)
            {
                // Read failures are logged without a user name, because read methods receive none.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение основных настроек системы", exp);
                throw;
            }
        }

        /// <summary>
        /// Обновить основные настройки программы
        /// </summary>
        /// <param name="programStg">Новые параметры</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateGeneralSettingAsync(GeneralSettingDto programStg, string userName)
        {
            // Validation, the rights check and the load of all settings must succeed in that order
            // before any row is changed; any failure is logged with the caller's login and
            // rethrown.
            try
            {
                // Only the two name fields are required. Announcement, AnnouncementFont and
                // AnnouncementSpeed may be null or empty, and they are copied as given whenever
                // they differ from the stored text.
                if (programStg == null || string.IsNullOrEmpty(programStg.SoftwareName) || string.IsNullOrEmpty(programStg.SoftwareShortName))
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                // The rights check comes after validation, so an empty or incomplete model is
                // rejected without a user lookup. A null user and a user with Allowed false are
                // treated the same way.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // All setting rows are loaded, not only the general ones. The key comparisons
                // below decide which rows change, and rows with other keys pass through untouched.
                var changedParameters = await _repositoryManager.SystemSettingRepository.GetAllAsync();
                // An empty settings table is reported as an error instead of silently saving
                // nothing.
                if (changedParameters.Count == 0)
                    throw new Exception("Не удалось загрузить основные настройки систмы");

                // One timestamp is shared by every change in this call. It also serves as the
                // marker that selects the rows to save at the end.
                var dateOfChange = DateTime.UtcNow;
                // Changed rows record the editor's profile name, not the login that was passed in.
                var profileName = user.ProfileName;
                // The else-if chain matches each row to at most one key. A row is touched only
                // when its stored Name differs from the incoming value, so unchanged settings keep
                // their previous DateOfChange and UserHasChanged.
                foreach (var parameter in changedParameters)
                {
                    // Values are compared as strings with ordinary equality, so a change in case
                    // alone counts as a change.
                    if (parameter.Id == SettingKeys.General.SoftwareName && parameter.Name != programStg.SoftwareName)
                    {
                        parameter.Name = programStg.SoftwareName;
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                    else if (parameter.Id == SettingKeys.General.SoftwareShortName && parameter.Name != programStg.SoftwareShortName)
                    {
                        parameter.Name = programStg.SoftwareShortName;
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                    else if (parameter.Id == SettingKeys.General.Announcement && parameter.Name != programStg.Announcement)
                    {
                        parameter.Name = programStg.Announcement;
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                    else if (parameter.Id == SettingKeys.General.AnnouncementFont && parameter.Name != programStg.AnnouncementFont)
                    {
                        parameter.Name = programStg.AnnouncementFont;
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                    else if (parameter.Id == SettingKeys.General.AnnouncementSpeed && parameter.Name != programStg.AnnouncementSpeed)
                    {
                        parameter.Name = programStg.AnnouncementSpeed;
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                    else if (parameter.Id == SettingKeys.General.MaximumUploadFileSize && (parameter.Name != programStg.MaximumUploadFileSize.ToString()))
                    {
                        // Every setting value is kept as text in Name, so the numeric size is
                        // compared and stored through ToString(). For example, 50 becomes "50",
                        // and a stored "50" causes no update.
                        parameter.Name = programStg.MaximumUploadFileSize.ToString();
                        parameter.DateOfChange = dateOfChange;
                        parameter.UserHasChanged = profileName;
                    }
                }

                // Only rows stamped with this call's dateOfChange are passed on. If only
                // SoftwareShortName differs, UpdateAsync gets that one row. If nothing differs, it
                // gets an empty sequence.
                await _repositoryManager.SystemSettingRepository.UpdateAsync(changedParameters.Where(m => m.DateOfChange == dateOfChange));
            }
            catch (Exception exp)
            {
                // Update failures are logged with the caller's login so the failed attempt can be
                // traced to a user.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    "Обновление основных настроек программы", exp, userName);
                throw;
            }
        }

        #endregion

        #region Storage Time configuration

        /// <summary>
        /// Получить настройки времени хранения данных
        /// </summary>
        /// <returns>Настройки времени хранения данных</returns>
        public async Task<EntityResponseDto<StorageSettingDto>> GetStorageSettingAsync()
        {
            // Reads the same settings model as GetGeneralSettingAsync and maps it to the
            // storage-time DTO.
            try
            {
                var domainModel = await _repositoryManager.SystemSettingRepository.GetSettingAsync();
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<StorageSettingDto>(ServiceMapper.Mapper.Map<StorageSettingDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение настроек времени хранения данных", exp);
                throw;
            }
        }

        /// <summary>
        /// Обновить настройки времени хранения данных
        /// </summary>
        /// <param name="storageStg">Новые параметры</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateStorageSettingAsync(StorageSettingDto storageStg, string userName)
        {
            try
            {
                // Only a null model is rejected here. Each value's lower bound is checked per row
                // in the loop.
                if (storageStg == null)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                // Same rights gate as every other write: a missing user or Allowed false stops the
                // update before any settings are loaded.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                var changedParameters = await _repositoryManager.SystemSettingRepository.GetAllAsync();
                if (changedParameters.Count == 0)
                    throw new Exception("Не удалось загрузить настройки времени хранения данных");

                // The shared timestamp marks the rows changed in this call for the final save.
                var dateOfChange = DateTime.UtcNow;
                var profileName = user.ProfileName;
                // Each branch applies one retention value only when it meets its minimum: system
                // log 60, interaction log 15, session log 30, temporary files 10, notifications
                // 30, protocols 90, removed content 1. A smaller value is ignored without an
                // error, and the stored value stays.
                foreach (var parameters in changedParameters)
                {
                    // Example: SystemLogStorageTime 45 fails the >= 60 test, no later branch has
                    // this key, and the row is left as it was. A value of 120 against a stored
                    // "90" rewrites Name to "120" and stamps the row.
                    if (parameters.Id == SettingKeys.Logging.SystemLogStorage && storageStg.SystemLogStorageTime >= 60)
                    {
                        if (storageStg.SystemLogStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.SystemLogStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        // Once the row's key has matched with a valid value, continue skips the
                        // remaining key checks.
                        continue;
                    }

                    if (parameters.Id == SettingKeys.Logging.InteractionLogStorage && storageStg.InteractionLogStorageTime >= 15)
                    {
                        if (storageStg.InteractionLogStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.InteractionLogStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    if (parameters.Id == SettingKeys.Logging.SessionLogStorage && storageStg.SessionLogStorageTime >= 30)
                    {
                        if (storageStg.SessionLogStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.SessionLogStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    if (parameters.Id == SettingKeys.Logging.TmpFileStorage && storageStg.TempFilesStorageTime >= 10)
                    {
                        if (storageStg.TempFilesStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.TempFilesStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    if (parameters.Id == SettingKeys.Logging.NotificationStorage && storageStg.NotificationStorageTime >= 30)
                    {
                        if (storageStg.NotificationStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.NotificationStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    if (parameters.Id == SettingKeys.Logging.ProtocolStorage && storageStg.ProtocolStorageTime >= 90)
                    {
                        if (storageStg.ProtocolStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.ProtocolStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    // The last branch needs no continue because nothing follows it in the loop
                    // body.
                    if (parameters.Id == SettingKeys.Logging.RemoveContentStorage && storageStg.RemoveContentStorageTime >= 1)
                        if (storageStg.RemoveContentStorageTime.ToString() != parameters.Name)
                        {
                            parameters.Name = storageStg.RemoveContentStorageTime.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                }

                // As in the general update, only rows carrying this call's timestamp are saved. If
                // no value changed, an empty sequence is passed.
                await _repositoryManager.SystemSettingRepository.UpdateAsync(changedParameters.Where(m => m.DateOfChange == dateOfChange));
            }
            catch (Exception exp)
            {
                // Failures are logged as Common/Update with the caller's login, then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    "Обновление настроек времени хранения данных", exp, userName);
                throw;
            }
        }

        #endregion

        #region QuestionOnUpdatingAlert

        /// <summary>
        /// Получить настройки оповещений о проверке тестовых заданий
        /// </summary>
        /// <returns>Настройки оповещений о проверке тестовых заданий</returns>
        public async Task<EntityResponseDto<QuestionOnUpdatingAlertSettingDto>> GetQuestionOnUpdatingAlertSettingAsync()
        {
            try
            {
                // Again the shared settings model, this time mapped to the DTO for test-question
                // alerts.
                var domainModel = await _repositoryManager.SystemSettingRepository.GetSettingAsync();
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<QuestionOnUpdatingAlertSettingDto>(ServiceMapper.Mapper.Map<QuestionOnUpdatingAlertSettingDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение настроек оповещений о проверке тестовых заданий", exp);
                throw;
            }
        }

        /// <summary>
        /// Обновить настройки оповещений о проверке тестовых заданий
        /// </summary>
        /// <param name="setting">Новые параметры</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateQuestionOnUpdatingAlertSettingAsync(QuestionOnUpdatingAlertSettingDto setting, string userName)
        {
            try
            {
                // Only null is rejected up front. The range checks happen per row, and
                // out-of-range values are skipped rather than reported.
                if (setting == null)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                var changedParameters = await _repositoryManager.SystemSettingRepository.GetAllAsync();
                if (changedParameters.Count == 0)
                    throw new Exception("Не удалось загрузить настройки рассылки оповещений о проверке тестовых заданий");

                // The shared stamp selects the changed rows for the final UpdateAsync.
                var dateOfChange = DateTime.UtcNow;
                var profileName = user.ProfileName;
                foreach (var parameters in changedParameters)
                {
                    // Allowed ranges are inclusive: the deadline is 0 to 90, the reminder 0 to 30,
                    // and the auto-report day 0 to 7. For example, QuestionOnUpdateAutoReportDay 8
                    // is out of range, so the stored day is kept and no error is raised.
                    if (parameters.Id == SettingKeys.VerificationQuestion.DeadlineForVerificationQuestion && (setting.DeadlineForUpdatingQuestion >= 0 && setting.DeadlineForUpdatingQuestion <= 90))
                    {
                        if (setting.DeadlineForUpdatingQuestion.ToString() != parameters.Name)
                        {
                            parameters.Name = setting.DeadlineForUpdatingQuestion.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    if (parameters.Id == SettingKeys.VerificationQuestion.RemindAboutNeedVerificationQuestion && (setting.RemindAboutNeedUpdateQuestion >= 0 && setting.RemindAboutNeedUpdateQuestion <= 30))
                    {
                        if (setting.RemindAboutNeedUpdateQuestion.ToString() != parameters.Name)
                        {
                            parameters.Name = setting.RemindAboutNeedUpdateQuestion.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                        continue;
                    }

                    // This is the last check in the loop body, so it needs no continue.
                    if (parameters.Id == SettingKeys.VerificationQuestion.QuestionOnVerificationAutoReportDay && (setting.QuestionOnUpdateAutoReportDay >= 0 && setting.QuestionOnUpdateAutoReportDay <= 7))
                    {
                        if (setting.QuestionOnUpdateAutoReportDay.ToString() != parameters.Name)
                        {
                            parameters.Name = setting.QuestionOnUpdateAutoReportDay.ToString();
                            parameters.DateOfChange = dateOfChange;
                            parameters.UserHasChanged = profileName;
                        }
                    }
                }

                // Saves only the rows stamped above. An empty sequence reaches UpdateAsync when
                // every incoming value equals its stored one or falls out of range.
                await _repositoryManager.SystemSettingRepository.UpdateAsync(changedParameters.Where(m => m.DateOfChange == dateOfChange));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    "Обновление настроек оповещений о проверке тестовых заданий", exp, userName);
                throw;
            }
        }

        #endregion

        #region Interaction

        /// <summary>
        /// Получить конфигурацию Smtp сервера
        /// </summary>
        /// <returns>Конфигурация Smtp сервера</returns>
        public async Task<EntityResponseDto<SmtpConfigDto>> GetSmtpConfigAsync()
        {
            try
            {
                // Interaction settings are looked up by external system type. The E_MAIL record
                // holds the SMTP server settings.
                var domainModel = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.E_MAIL);
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<SmtpConfigDto>(ServiceMapper.Mapper.Map<SmtpConfigDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение конфигурации Smtp сервера", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить API ИУС «РСП»
        /// </summary>
        /// <returns>API ИУС «РСП»</returns>
        public async Task<EntityResponseDto<RspConfigDto>> GetRspConfigAsync()
        {
            try
            {
                // Same lookup for the RSP record. A missing record becomes an exception that is
                // logged and rethrown.
                var domainModel = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.RSP);
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<RspConfigDto>(ServiceMapper.Mapper.Map<RspConfigDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение API ИУС «РСП»", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить API ЦС «ЗУП»
        /// </summary>
        /// <returns>API ЦС «ЗУП»</returns>
        public async Task<EntityResponseDto<CsZupConfigDto>> GetCsZupConfigAsync()
        {
            try
            {
                // Same lookup for the CS_ZUP record.
                var domainModel = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP);
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<CsZupConfigDto>(ServiceMapper.Mapper.Map<CsZupConfigDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение API ЦС «ЗУП»", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить параметры синхронизации учетных данных со Службой каталогов
        /// </summary>
        /// <returns>Параметры синхронизации учетных данных со Службой каталогов</returns>
        public async Task<EntityResponseDto<DirectoryServiceConfigDto>> GetDirectoryServiceConfigAsync()
        {
            try
            {
                // Same lookup for the DIRECTORY_SERVICE record. Its error log text is the one
                // passed below.
                var domainModel = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.DIRECTORY_SERVICE);
                if (domainModel == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<DirectoryServiceConfigDto>(ServiceMapper.Mapper.Map<DirectoryServiceConfigDto>(domainModel));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение API ЦС «ЗУП»", exp);
                throw;
            }
        }

        /// <summary>
        /// Удалить конфигурации API внешней системы
        /// </summary>
        /// <param name="ids">List of keys</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task DeleteConfigsAsync(IEnumerable<Guid> ids, string userName)
        {
            try
            {
                // An empty key list is rejected before the rights check. Count() enumerates the
                // sequence here, and the same sequence is then passed to DeleteAsync.
                if (ids.Count() == 0)
                    throw new Exception("Полученный список ключей пуст");

                // The rights check comes after the empty-list check, so an empty request fails the
                // same way for every user.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // All keys are handed to the repository in one call. This method does not check
                // which external system the keys belong to.
                await _repositoryManager.InteractionSettingRepository.DeleteAsync(ids);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Delete, DebugLevel.ERROR,
                    "Удаление конфигураций WebSphere MQ", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Получить предикат выборки конфигураций ИУС «ДЭБ»
        /// </summary>
        /// <param name="search">Модель поиска данных</param>
        /// <returns>Возвращает предикат выборки конфигураций ИУС «ДЭБ»</returns>
        private Expression<Func<InteractionSetting, bool>> GetDebConfigsSearchPredicate(SearchTableDto search)
        {
            // Builds the DEB filter shared by the list and the export. The filter is an
            // expression, so the repository can apply it to its query.
            try
            {
                // Starts from an always-true predicate and narrows it with And, so a filter that
                // is not given adds nothing.
                Expression<Func<InteractionSetting, bool>> predicate = PredicateBuilder.True<InteractionSetting>();
                // Limits results to DEB configurations. Both sides are cast to int for the
                // comparison.
                predicate = predicate.And(m => (int)m.ExternalSystem == (int)ExternalSystemType.DEB);
                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // The search text is lower-cased and trimmed in place, which changes the
                    // caller's search object. The lambdas below read search.search_data through
                    // the captured object, so they use the normalized text.
                    search.search_data = search.search_data.ToLower().Trim();

                    // search_param selects the field: 0 endpoint, 1 user name, 2 filial name, 3
                    // last editor. Any other value adds no text filter. Each branch checks that
                    // the field is present before calling ToLower on it.
                    if (search.search_param == 0)
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Endpoint) && m.Endpoint.ToLower().Contains(search.search_data));
                    else if (search.search_param == 1)
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserName) && m.UserName.ToLower().Contains(search.search_data));
                    else if (search.search_param == 2)
                        predicate = predicate.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(search.search_data));
                    else if (search.search_param == 3)
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));
                }

                // The filial filter matches the parent of each configuration's filial, so it
                // returns configurations of units under the given filial.
                if (search.filialid != null)
                    predicate = predicate.And(m => m.Filial.ParentId == search.filialid.Value);

                // dt_start and dt_end bound DateOfChange through WhereDateBetween.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                // Exceptions propagate unchanged to the public caller, which does the logging.
                throw;
            }
        }

        /// <summary>
        /// Получить предикат сортировки конфигураций ИУС «ДЭБ»
        /// </summary>
        /// <param name="search">Модель поиска данных</param>
        /// <returns>Возвращает предикат сортировки конфигураций ИУС «ДЭБ»</returns>
        private Func<IQueryable<InteractionSetting>, IOrderedQueryable<InteractionSetting>> GetDebConfigsOrderPredicate(SearchTableDto search)
        {
            try
            {
                // Builds the ordering as a delegate that GetAllAsync applies to the filtered set.
                Func<IQueryable<InteractionSetting>, IOrderedQueryable<InteractionSetting>> orderBy = null;

                // sord must equal "asc" exactly for ascending order. Any other value, including
                // null or "ASC", gives descending order.
                if (search.sord == "asc")
                {
                    // sidx names a column as the client sends it, and an unknown or missing name
                    // falls back to DateOfChange. Example: sord "desc" with sidx "userName" gives
                    // OrderByDescending on UserName.
                    if (search.sidx == "endpoint")
                        orderBy = m => m.OrderBy(m => m.Endpoint);
                    else if (search.sidx == "userName")
                        orderBy = m => m.OrderBy(m => m.UserName);
                    else if (search.sidx == "filialName")
                        orderBy = m => m.OrderBy(m => m.Filial.Name);
                    else if (search.sidx == "synchroTime")
                        orderBy = m => m.OrderBy(m => m.SynchroTime);
                    else if (search.sidx == "userHasChanged")
                        orderBy = m => m.OrderBy(m => m.UserHasChanged);
                    else
                        orderBy = m => m.OrderBy(m => m.DateOfChange);
                }
                else
                {
                    if (search.sidx == "endpoint")
                        orderBy = m => m.OrderByDescending(m => m.Endpoint);
                    else if (search.sidx == "userName")
                        orderBy = m => m.OrderByDescending(m => m.UserName);
                    else if (search.sidx == "filialName")
                        orderBy = m => m.OrderByDescending(m => m.Filial.Name);
                    else if (search.sidx == "synchroTime")
                        orderBy = m => m.OrderByDescending(m => m.SynchroTime);
                    else if (search.sidx == "userHasChanged")
                        orderBy = m => m.OrderByDescending(m => m.UserHasChanged);
                    else
                        orderBy = m => m.OrderByDescending(m => m.DateOfChange);
                }
                // The result is never null, because every path assigns one of the orderings.
                return orderBy;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить список конфигураций ИУС «ДЭБ»
        /// </summary>
        /// <param name="search">Модель поиска данных</param>
        /// <returns>Список конфигураций ИУС «ДЭБ»</returns>
        public async Task<DataTableResponseDto<DebConfigDto>> GetDebConfigsAsync(SearchTableDto search)
        {
            try
            {
                // GetDebConfigsAsync and GetDebConfigReportAsync build the same filter and
                // ordering, so the list and the export agree on which rows match and in what
                // order.
                var predicate = GetDebConfigsSearchPredicate(search);
                var orderBy = GetDebConfigsOrderPredicate(search);

                // The total is counted with the same predicate before paging, so the page count
                // covers all matches, not just the page returned.
                var totalRecords = await _repositoryManager.InteractionSettingRepository.CountAsync(predicate);

                // Pages are rounded up: 45 records with rows 20 gives Math.Ceiling(2.25) = 3
                // pages. With no records the page count is set to 0 directly.
                var totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;

                // page is 1-based: page 3 with rows 20 skips 40 records and takes up to 20.
                var result = await _repositoryManager.InteractionSettingRepository.GetAllAsync(predicate, orderBy,
                                                (search.page - 1) * search.rows, search.rows);

                // The response carries the page count, the requested page, the total and the
                // mapped rows of this page.
                return new DataTableResponseDto<DebConfigDto>(totalPages, search.page, totalRecords,
                    ServiceMapper.Mapper.Map<IReadOnlyList<DebConfigDto>>(result));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение списка конфигураций ИУС «ДЭБ»", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить записи автозавершения при поиске конфигураций ИУС «ДЭБ»
        /// </summary>
        /// <param name="search">Модель поиска данных</param>
        /// <returns>Список уникальных записей</returns>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetDebConfigAutocompleteRecordsAsync(SearchTableDto search)
        {
            try
            {
                // These defaults apply when search_param is not 0 to 3: suggestions come from
                // Endpoint in ascending order, with no text filter.
                Expression<Func<InteractionSetting, string>> selector = x => x.Endpoint;
                // Same DEB restriction as the list search, built separately because this method
                // also picks a selector and an ordering.
                Expression<Func<InteractionSetting, bool>> predicate = PredicateBuilder.True<InteractionSetting>();
                predicate = predicate.And(m => (int)m.ExternalSystem == (int)ExternalSystemType.DEB);
                Func<IQueryable<InteractionSetting>, IOrderedQueryable<InteractionSetting>> orderBy = m => m.OrderBy(m => m.Endpoint);

                // term starts empty. Contains("") is true for any string, so a blank search keeps
                // only the check that the chosen field is present.
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }

                // Each case sets the returned field, its ordering and its text filter together, so
                // suggestions come from the field being searched and are sorted by it.
                switch (search.search_param)
                {
                    case 0:
                        selector = x => x.Endpoint;
                        orderBy = m => m.OrderBy(m => m.Endpoint);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.Endpoint) && m.Endpoint.ToLower().Contains(term));
                        break;
                    case 1:
                        selector = x => x.UserName;
                        orderBy = m => m.OrderBy(m => m.UserName);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserName) && m.UserName.ToLower().Contains(term));
                        break;
                    case 2:
                        selector = x => x.Filial.Name;
                        orderBy = m => m.OrderBy(m => m.Filial.Name);
                        predicate = predicate.And(m => m.FilialId.HasValue && m.Filial.Name.ToLower().Contains(term));
                        break;
                    case 3:
                        selector = x => x.UserHasChanged;
                        orderBy = m => m.OrderBy(m => m.UserHasChanged);
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                        break;
                }

                // Here the filial filter compares FilialId with the given id directly, while the
                // list search compares Filial.ParentId.
                if (search.filialid.HasValue)
                {
                    predicate = predicate.And(m => m.FilialId == search.filialid.Value);
                }

                // The same date bounds on DateOfChange as the list search.
                predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

                // At most 15 distinct values of the selected field are returned.
                var result = await _repositoryManager.InteractionSettingRepository.GetUniqueElementsAsync(predicate, orderBy, selector, 15);

                return new EntityResponseDto<IReadOnlyList<string>>(result);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Получение записей автозавершения при поиске конфигураций ИУС «ДЭБ»", exp);
                throw;
            }
        }

        /// <summary>
        /// Получить конфигурацию ИУС «ДЭБ»
        /// </summary>
        /// <param name="id">Fine key</param>
        /// <returns>Конфигурация ИУС «ДЭБ»</returns>
        public async Task<EntityResponseDto<DebConfigDto>> GetDebConfigAsync(Guid id)
        {
            try
            {
                // The record is fetched by id alone and mapped to DebConfigDto.
                var result = await _repositoryManager.InteractionSettingRepository.GetByIdAsync(id);
                if (result == null)
                    throw new Exception("Запись не найдена");

                return new EntityResponseDto<DebConfigDto>(ServiceMapper.Mapper.Map<DebConfigDto>(result));
            }
            catch (Exception exp)
            {
                // The requested id is included in the log message so the failed lookup can be
                // identified.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    $"Получение конфигурации ИУС «ДЭБ» {id}", exp);
                throw;
            }
        }

        /// <summary>
        /// Добавить конфигурацию ИУС «ДЭБ»
        /// </summary>
        /// <param name="debConfig">Model</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task AddDebConfigAsync(DebConfigDto debConfig, string userName)
        {
            try
            {
                // A configuration needs an endpoint and a filial that is set and is not the
                // DataArea root key.
                if (debConfig == null || string.IsNullOrEmpty(debConfig.Endpoint) || debConfig.FilialId == null || debConfig.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                // Only one DEB configuration is allowed per filial. The existence check runs
                // before the rights check, so a duplicate is reported even to a user without
                // rights.
                var configIsExist = await _repositoryManager.InteractionSettingRepository.ConfigExist(ExternalSystemType.DEB, debConfig.FilialId.Value);
                if (configIsExist)
                    throw new Exception("Конфигурация для указанной структурной единицы уже существует");

                // The editor's profile is needed later, because user.ProfileName is passed to the
                // new entity.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // StartLoadingDays is rebuilt from scratch by OR-ing each selected value into the
                // Days flags. For example, values 1 and 4 give 5. A null list leaves it at 0.
                debConfig.StartLoadingDays = 0;
                if (debConfig.StartLoadingDayValues != null)
                    foreach (var day in debConfig.StartLoadingDayValues)
                    {
                        debConfig.StartLoadingDays |= (Days)day;
                    }

                // The password goes through DES.Encrypt before the entity is built.
                // user.ProfileName is passed as the editing user.
                await _repositoryManager.InteractionSettingRepository.AddAsync(new InteractionSetting(ExternalSystemType.DEB, debConfig.UserName, DES.Encrypt(debConfig.Password),
                    debConfig.Endpoint, debConfig.Parameters, debConfig.SynchroTime, debConfig.StartLoadingDays, debConfig.FilialId, user.ProfileName));
            }
            catch (Exception exp)
            {
                // Creation failures are logged as Common/Create with the caller's login.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Create, DebugLevel.ERROR,
                    "Создание конфигурации ИУС «ДЭБ»", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить конфигурацию ИУС «ДЭБ»
        /// </summary>
        /// <param name="debConfig">Model</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateDebConfigAsync(DebConfigDto debConfig, string userName)
        {
            try
            {
                // Same required fields as when adding: endpoint, and a filial that is set and is
                // not the DataArea root.
                if (debConfig == null || string.IsNullOrEmpty(debConfig.Endpoint) || debConfig.FilialId == null || debConfig.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                // The existing record is loaded, changed through its Update method, and saved
                // below.
                var changedConfig = await _repositoryManager.InteractionSettingRepository.GetAsync(debConfig.Id);
                if (changedConfig == null)
                    throw new Exception("Запись не найдена");

                // Uniqueness is checked only when the filial changes, so saving a configuration
                // under its own filial does not collide with itself.
                if (changedConfig.FilialId != debConfig.FilialId)
                {
                    var configIsExist = await _repositoryManager.InteractionSettingRepository.ConfigExist(ExternalSystemType.DEB, debConfig.FilialId.Value);
                    if (configIsExist)
                        throw new Exception("Конфигурация для указанной структурной единицы уже существует");
                }

                // The rights check runs after both existence checks, as in the add path.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The day flags are rebuilt from the incoming list exactly as in
                // AddDebConfigAsync.
                debConfig.StartLoadingDays = 0;
                if (debConfig.StartLoadingDayValues != null)
                    foreach (var day in debConfig.StartLoadingDayValues)
                    {
                        debConfig.StartLoadingDays |= (Days)day;
                    }
                // The incoming Password is encrypted and passed to Update on every save, together
                // with the other fields and the editor's profile name.
                changedConfig.Update(debConfig.UserName, DES.Encrypt(debConfig.Password), debConfig.Endpoint,
                    debConfig.Parameters, debConfig.SynchroTime, debConfig.StartLoadingDays, debConfig.FilialId, user.ProfileName);

                await _repositoryManager.InteractionSettingRepository.UpdateAsync(changedConfig);
            }
            catch (Exception exp)
            {
                // debConfig?.Id keeps the log message buildable when the model itself was null.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление конфигурации ИУС «ДЭБ» {debConfig?.Id}", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить параметры подключения к ИУС "РСП"
        /// </summary>
        /// <param name="rspConfig">Параметры подключения</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateRspConfigAsync(RspConfigDto rspConfig, string userName)
        {
            try
            {
                // Only null is rejected. Endpoint, credentials and schedule are stored as given.
                if (rspConfig == null)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The day flags are rebuilt from StartLoadingDayValues. For example, a list of 2
                // and 8 gives 10, and a null list gives 0.
                rspConfig.StartLoadingDays = 0;
                if (rspConfig.StartLoadingDayValues != null)
                    foreach (var day in rspConfig.StartLoadingDayValues)
                    {
                        rspConfig.StartLoadingDays |= (Days)day;
                    }

                // The RSP configuration is replaced, not edited: records of type RSP are deleted
                // and a new one is added. The incoming Id is not passed to the new entity.
                await _repositoryManager.InteractionSettingRepository.DeleteAsync(ExternalSystemType.RSP);
                await _repositoryManager.InteractionSettingRepository.AddAsync(new InteractionSetting(ExternalSystemType.RSP, rspConfig.UserName, DES.Encrypt(rspConfig.Password),
                    rspConfig.Endpoint, rspConfig.SynchroTime, rspConfig.StartLoadingDays, user.ProfileName));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление настроек API ИУС «РСП» {rspConfig?.Id}", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить конфигурацию API ЦС «ЗУП»
        /// </summary>
        /// <param name="csZupConfig">Параметры подключения</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateCsZupConfigAsync(CsZupConfigDto csZupConfig, string userName)
        {
            try
            {
                if (csZupConfig == null)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Same day-flag rebuild as the other connection settings.
                csZupConfig.StartLoadingDays = 0;
                if (csZupConfig.StartLoadingDayValues != null)
                    foreach (var day in csZupConfig.StartLoadingDayValues)
                    {
                        csZupConfig.StartLoadingDays |= (Days)day;
                    }

                // CS_ZUP is replaced the same way, by deleting by type and then adding a new
                // record built from the DTO.
                await _repositoryManager.InteractionSettingRepository.DeleteAsync(ExternalSystemType.CS_ZUP);
                await _repositoryManager.InteractionSettingRepository.AddAsync(new InteractionSetting(ExternalSystemType.CS_ZUP, csZupConfig.UserName, DES.Encrypt(csZupConfig.Password), csZupConfig.Endpoint,
                    csZupConfig.SynchroTime, csZupConfig.StartLoadingDays, user.ProfileName));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление настроек API ЦС «ЗУП» {csZupConfig?.Id}", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить настройки синхронизации учетных данных со Службой каталогов
        /// </summary>
        /// <param name="config">Параметры подключения</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateDirectoryServiceConfigAsync(DirectoryServiceConfigDto config, string userName)
        {
            try
            {
                if (config == null)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // Same day-flag rebuild as the other connection settings.
                config.StartLoadingDays = 0;
                if (config.StartLoadingDayValues != null)
                    foreach (var day in config.StartLoadingDayValues)
                    {
                        config.StartLoadingDays |= (Days)day;
                    }

                // DIRECTORY_SERVICE is replaced by deleting by type and then adding. This
                // constructor call passes no endpoint, only credentials, synchronization time,
                // days and the editor.
                await _repositoryManager.InteractionSettingRepository.DeleteAsync(ExternalSystemType.DIRECTORY_SERVICE);
                await _repositoryManager.InteractionSettingRepository.AddAsync(new InteractionSetting(ExternalSystemType.DIRECTORY_SERVICE, config.UserName, DES.Encrypt(config.Password), config.SynchroTime,
                    config.StartLoadingDays, user.ProfileName));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление настроек синхронизации учетных данных со Службой каталогов {config?.Id}", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Обновить конфигурацию Smtp сервера
        /// </summary>
        /// <param name="smtpConfig">Параметры подключения</param>
        /// <param name="userName">Логин пользователя, отправившего запрос</param>
        public async Task UpdateSmtpConfigAsync(SmtpConfigDto smtpConfig, string userName)
        {
            try
            {
                // Host and From must be non-empty and Port must be positive. Credentials and
                // EnableSsl are taken as given.
                if (smtpConfig == null || string.IsNullOrEmpty(smtpConfig.Host) || string.IsNullOrEmpty(smtpConfig.From) || smtpConfig.Port <= 0)
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");

                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The E_MAIL record is replaced by deleting by type and then adding, so the SMTP
                // settings are always written as a whole.
                await _repositoryManager.InteractionSettingRepository.DeleteAsync(ExternalSystemType.E_MAIL);
                await _repositoryManager.InteractionSettingRepository.AddAsync(new InteractionSetting(ExternalSystemType.E_MAIL, smtpConfig.UserName, DES.Encrypt(smtpConfig.Password), smtpConfig.Host, smtpConfig.Port,
                    smtpConfig.From, smtpConfig.EnableSsl, user.ProfileName));
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Update, DebugLevel.ERROR,
                    $"Обновление настроек SMTP сервера  {smtpConfig?.Id}", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Сформировать файл с информацией об API ИУС «ДЭБ»
        /// </summary>
        /// <param name="search">Запрос</param>
        /// <param name="format">Формат файла</param>
        /// <param name="template">Шаблон</param>
        /// <returns>Сформирвоанный файл</returns>
        public async Task<FileDto> GetDebConfigReportAsync(SearchTableDto search, string format, string template)
        {
            try
            {
                // Uses the same predicate, ordering and page window as GetDebConfigsAsync, so the
                // export holds only the requested page. With rows 20 on page 2, it exports records
                // 21 to 40.
                var predicate = GetDebConfigsSearchPredicate(search);
                var orderBy = GetDebConfigsOrderPredicate(search);

                var result = await _repositoryManager.InteractionSettingRepository.GetAllAsync(predicate, orderBy,
                                                (search.page - 1) * search.rows, search.rows);

                // The report generator turns the mapped rows into file content for the given
                // format and template. The FileDto then gets a fixed title and the same format.
                var file = _reportGenerator.BuildDebConfigReport(ServiceMapper.Mapper.Map<IReadOnlyList<DebConfigDto>>(result), format, template);
                return new FileDto($"Настройки API ИУС «ДЭБ»", format, file);
            }
            catch (Exception exp)
            {
                // Export failures are logged as reads without a user name.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Common, OperationType.Read, DebugLevel.ERROR,
                    "Экспорт настроек API ИУС «ДЭБ»", exp);
                throw;
            }
        }

        /// <summary>
        /// Проверить подключение к API ИУС «РСП»
        /// </summary>
        public async Task TestRspConnectionAsync(string currentUserLogin)
        {
            // taskId stays null until the interaction log entry exists. The catch uses it to tell
            // whether that entry must be marked as failed.
            Guid? taskId = null;
            try
            {
                // Rights are checked before the configuration is loaded, so a user without rights
                // learns nothing about whether it exists.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(currentUserLogin);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The test uses the stored RSP configuration, not parameters from the request, so
                // settings must be saved before they can be tested.
                var confg = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.RSP);
                if (confg == null)
                    throw new Exception("Не заданы параметры подключения к API ИУС «РСП»");

                // The record is mapped to RspConfigDto, which is the type passed to the protocol
                // storage service's test call.
                var connection = ServiceMapper.Mapper.Map<RspConfigDto>(confg);

                // A fresh id per test links the Run entry to its later Completed or failed state.
                taskId = Guid.NewGuid();
                // The Run entry is written before the external call. A null Endpoint is replaced
                // so that the entry always has a value.
                await _repositoryManager.InteractionLogRepository.AddAsync(new InteractionLog(taskId.Value, ExternalSystemType.RSP.Description(), InteractionResultType.Run.Description(),
                    connection.Endpoint ?? "", "Тестовое подключение к API ИУС «РСП»", user.ProfileName));

                //---------------------------------------------BUSINESS LOGIC BEGIN---------------------------------------------

                await _protocolStorageInteractionService.TestProtocolStorageConnectionAsync(connection);

                //---------------------------------------------BUSINESS LOGIC END-----------------------------------------------

                await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId.Value, InteractionResultType.Completed);
            }
            catch (Exception exp)
            {
                // Failures that happen before the log entry exists, such as missing rights or a
                // missing configuration, go only to the system log.
                if (taskId != null)
                {
                    // The interaction entry created above is moved to its exception state with the
                    // caught error.
                    await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId.Value, exp);
                }
                // The failure is also written to the system log under the Rsp subsystem with the
                // caller's login, then rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Rsp, OperationType.Read, DebugLevel.ERROR,
                    "Тестовое подключение к API ИУС «РСП»", exp, currentUserLogin);
                throw;
            }
        }

        /// <summary>
        /// Проверить подключение к API ЦС "ЗУП"
        /// </summary>
        public async Task TestZupConnectionAsync(string userName)
        {
            // Same state rule as the RSP test: taskId is set only once the interaction entry has
            // been added.
            Guid? taskId = null;
            try
            {
                // The rights check comes first, before the ZUP configuration is read.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                if (user == null || !user.Allowed)
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");

                // The stored CS_ZUP configuration drives the test; a missing one stops before
                // anything is logged as running.
                var confg = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.CS_ZUP);
                if (confg == null)
                    throw new Exception("Не заданы параметры подключения к API ЦС «ЗУП»");

                // The configuration is mapped to CsZupConfigDto and passed to the corporate
                // reference service's test call.
                var connection = ServiceMapper.Mapper.Map<CsZupConfigDto>(confg);

                taskId = Guid.NewGuid();
                // The Run entry records the system, the endpoint or a substitute value, the test
                // description and the editor's profile name.
                await _repositoryManager.InteractionLogRepository.AddAsync(new InteractionLog(taskId.Value, ExternalSystemType.CS_ZUP.Description(), InteractionResultType.Run.Description(),
                    connection.Endpoint ?? "", "Тестовое подключение к API ЦС «ЗУП»", user.ProfileName));

                //---------------------------------------------BUSINESS LOGIC BEGIN---------------------------------------------

                await _corporateReferenceInteractionService.TestConnectionAsync(connection);

                //---------------------------------------------BUSINESS LOGIC END-----------------------------------------------

                await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId.Value, InteractionResultType.Completed);
            }
            catch (Exception exp)
            {
                // Only a test that got as far as the Run entry has that entry marked as failed.
                if (taskId != null)
                {
                    await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId.Value, exp);
                }
                // The system log entry for this test uses the Rsp subsystem value, then the
                // exception is rethrown.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Rsp, OperationType.Read, DebugLevel.ERROR,
                    "Тестовое подключение к API ЦС «ЗУП»", exp, userName);
                throw;
            }
        }

        #endregion
    }
}
