/*
 * Declares course designer reads: course lists and public course lists with autocomplete, public
 * documents with autocomplete, the public section tree, a learner's course tree, and training data
 * for a course or for a document in a module. It also declares random question reads and caching
 * of question images and document files before they are opened.
 */
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    public interface IDesignerService
    {
        Task<EntityResponseDto<string>> CacheQuestImageFileBeforeOpenAsync(Guid questionId, string path, string userName);
        Task<EntityResponseDto<DocumentTrainingDto>> GetModuleDocumentTrainingDataAsync(Guid moduleId, Guid documentId);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetProgramAutocompleteRecordsAsync(SearchTableDto search, string userName);
        /// <summary>
        /// groupId and rating are both optional, while the course id and user name are required.
        /// </summary>
        Task<EntityResponseDto<CourseTrainingDataDto>> GetProgramTrainingAsync(Guid id, Guid? groupId, double? rating, string userName);
        Task<DataTableResponseDto<CourseTableDto>> GetProgramsAsync(SearchTableDto search, string userName);
        Task<DataTableResponseDto<SectionTreeDto>> GetPublicSectionTreeAsync(Guid? filialId);
        /// <summary>
        /// The wrapped question type is nullable, so callers must handle a successful response that
        /// carries no question; bookMark is a plain string.
        /// </summary>
        Task<EntityResponseDto<QuestionTestDataDto?>> GetRandomQuestionAsync(Guid moduleId, Guid documentId, string bookMark);
        Task<DataTableResponseDto<UserCourseTreeDto>> GetUserProgramTreeAsync(Guid programId, string userName);
        Task<DataTableResponseDto<CourseTableDto>> GetPublicProgramsAsync(SearchTableDto search, string userName);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetPublicProgramAutocompleteRecordsAsync(SearchTableDto search, string userName);
        Task<DataTableResponseDto<DocumentTableDto>> GetPublicDocumentsAsync(SearchTableDto search, Guid? sectionId, string userName);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetPublicDocumentAutocompleteRecordsAsync(SearchTableDto search, Guid? sectionId, string userName);
        /// <summary>
        /// documentFileId is optional while documentId is required, and the result wraps a FileDto.
        /// </summary>
        Task<EntityResponseDto<FileDto>> CacheDocumentBeforeOpenAsync(Guid? documentFileId, Guid documentId, string path, string userName);
    }
}
