/*
 * Declares access to system settings. Storage, general, question-update alert, RSP, directory
 * service, CsZup and SMTP settings each have one get call and one update call. DebConfig records
 * have grid, autocomplete, single-record, add, update, delete and report calls. There are also
 * connection tests for ZUP and RSP and a license read.
 */
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business.Settings
{
    public interface ISettingService
    {
        Task<EntityResponseDto<StorageSettingDto>> GetStorageSettingAsync();
        Task<DataTableResponseDto<DebConfigDto>> GetDebConfigsAsync(SearchTableDto search);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetDebConfigAutocompleteRecordsAsync(SearchTableDto search);
        Task<EntityResponseDto<DebConfigDto>> GetDebConfigAsync(Guid id);
        /// <summary>
        /// Unlike the other DebConfig calls, this one is named DeleteConfigsAsync, so look for it
        /// under that name.
        /// </summary>
        Task DeleteConfigsAsync(IEnumerable<Guid> ids, string userName);
        Task<FileDto> GetDebConfigReportAsync(SearchTableDto search, string format, string template);
        Task AddDebConfigAsync(DebConfigDto debConfig, string userName);
        Task UpdateDebConfigAsync(DebConfigDto debConfig, string userName);
        Task UpdateGeneralSettingAsync(GeneralSettingDto programStg, string userName);
        Task UpdateStorageSettingAsync(StorageSettingDto storageStg, string userName);
        Task UpdateQuestionOnUpdatingAlertSettingAsync(QuestionOnUpdatingAlertSettingDto setting, string userName);
        Task UpdateRspConfigAsync(RspConfigDto rspConfig, string userName);
        Task UpdateDirectoryServiceConfigAsync(DirectoryServiceConfigDto config, string userName);
        Task UpdateCsZupConfigAsync(CsZupConfigDto csZupConfig, string userName);
        Task UpdateSmtpConfigAsync(SmtpConfigDto smtpConfig, string userName);
        /// <summary>
        /// Both connection tests return a bare Task, so the caller gets no result value back.
        /// </summary>
        Task TestZupConnectionAsync(string userName);
        Task TestRspConnectionAsync(string currentUserLogin);
        Task<EntityResponseDto<GeneralSettingDto>> GetGeneralSettingAsync();
        Task<EntityResponseDto<RspConfigDto>> GetRspConfigAsync();
        Task<EntityResponseDto<CsZupConfigDto>> GetCsZupConfigAsync();
        Task<EntityResponseDto<SmtpConfigDto>> GetSmtpConfigAsync();
        Task<EntityResponseDto<QuestionOnUpdatingAlertSettingDto>> GetQuestionOnUpdatingAlertSettingAsync();
        /// <summary>
        /// Takes the directory to read from, like the parameter of ILicenseService.GetLicense.
        /// </summary>
        Task<EntityResponseDto<LicenseDto>> GetLicenseAsync(string currentDirectory);
        Task<EntityResponseDto<DirectoryServiceConfigDto>> GetDirectoryServiceConfigAsync();
    }
}
