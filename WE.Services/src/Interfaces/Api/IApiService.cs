/*
 * Declares the external API calls: a connectivity test and reads of protocols, filials, courses
 * and documents. Each call takes a task id and an optional client secret after its own filters.
 */
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Api
{
    public interface IApiService
    {
        Task TestingApiAsync(Guid taskId, string? clientSecret);
        Task<ProtocolHeaderDto> GetProtocolByIdAsync(Guid id, Guid taskId, string? clientSecret);
        /// <summary>
        /// Every filter before taskId is nullable, so the name, course and period filters may each
        /// be passed as null.
        /// </summary>
        Task<IReadOnlyList<ProtocolTableDto>> GetProtocolsAsync(Guid? organizationalId, string? fio, string? course, DateTime? periodStart, DateTime? periodEnd, Guid taskId, string? clientSecret);
        Task<IReadOnlyList<FilialDto>> GetFilialsAsync(Guid taskId, string? clientSecret);
        Task<IReadOnlyList<CourseTableDto>> GetCoursesAsync(Guid? organizationalId, string? name, Guid taskId, string? clientSecret);
        Task<IReadOnlyList<DocumentTableDto>> GetDocumentsAsync(Guid? organizationalId, string? name, Guid taskId, string? clientSecret);
    }
}
