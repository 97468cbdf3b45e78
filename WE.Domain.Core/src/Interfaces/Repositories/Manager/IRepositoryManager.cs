/*
 * Exposes each data store as a read-only property, so a caller reaches every repository through
 * one object, and offers BeginTransactionAsync for grouping writes. The base repository's writes
 * call SaveChangesAsync at once, so several writes are committed or rolled back together only when
 * they run inside a transaction opened here first. The returned EF Core IDbContextTransaction
 * belongs to the caller, who must commit it and dispose it; disposing it without a commit rolls
 * the work back.
 */
using Microsoft.EntityFrameworkCore.Storage;
using WE.Domain.Interfaces.Repositories.Logging;
using WE.Domain.Interfaces.Repositories.Settings;
using WE.Domain.Interfaces.Repositories.SystemSettings;

namespace WE.Domain.Interfaces.Repositories.Manager;

/// <summary>
/// Single access point to every store of the data layer, over one unit of work.
/// </summary>
public interface IRepositoryManager
{
    IAlertTemplateRepository AlertTemplateRepository { get; }
    IAnswerRepository AnswerRepository { get; }
    IDepartmentDocumentRepository DepartmentDocumentRepository { get; }
    IDepartmentRepository DepartmentRepository { get; }
    IDocumentFileRepository DocumentFileRepository { get; }
    IDocumentRepository DocumentRepository { get; }
    /// <summary>
    /// SystemLogRepository, InteractionLogRepository, SessionLogRepository and UserAlertRepository
    /// all derive from ILogRepository, as their interfaces show.
    /// </summary>
    ISystemLogRepository SystemLogRepository { get; }
    IInteractionLogRepository InteractionLogRepository { get; }
    IFilialRepository FilialRepository { get; }
    IGradeStatisticRepository GradeStatisticRepository { get; }
    IGroupMemberRepository GroupMemberRepository { get; }
    IGroupCourseRepository GroupCourseRepository { get; }
    IGroupRepository GroupRepository { get; }
    /// <summary>
    /// InteractionSettingRepository and SystemSettingRepository come from the Settings namespace,
    /// while ApiSettingRepository, the last property, comes from SystemSettings.
    /// </summary>
    IInteractionSettingRepository InteractionSettingRepository { get; }
    IModuleDocumentRepository ModuleDocumentRepository { get; }
    IModuleProgrammableTaskRepository ModuleProgrammableTaskRepository { get; }
    IModuleQuestionRepository ModuleQuestionRepository { get; }
    IModuleRepository ModuleRepository { get; }
    IModuleSequenceTaskRepository ModuleSequenceTaskRepository { get; }
    IModuleTrainingRepository ModuleTrainingRepository { get; }
    IPostRepository PostRepository { get; }
    IProgrammableOptionRepository ProgrammableOptionRepository { get; }
    IProgrammableTaskRepository ProgrammableTaskRepository { get; }
    IProgrammableVariableRepository ProgrammableVariableRepository { get; }
    ICourseModuleRepository CourseModuleRepository { get; }
    ICourseRepository CourseRepository { get; }
    IProtocolAnswerRepository ProtocolAnswerRepository { get; }
    IProtocolProgrammableTaskRepository ProtocolProgrammableTaskRepository { get; }
    IProtocolQuestionRepository ProtocolQuestionRepository { get; }
    IProtocolRepository ProtocolRepository { get; }
    IProtocolSequenceAnswerRepository ProtocolSequenceAnswerRepository { get; }
    IProtocolSequenceItemRepository ProtocolSequenceItemRepository { get; }
    IProtocolThemeRepository ProtocolThemeRepository { get; }
    IProtocolTrainingRepository ProtocolTrainingRepository { get; }
    IQuestionRepository QuestionRepository { get; }
    ISectionRepository SectionRepository { get; }
    ISequenceAnswerRepository SequenceAnswerRepository { get; }
    ISequenceGraphRepository SequenceGraphRepository { get; }
    ISequenceOptionRepository SequenceOptionRepository { get; }
    ISequenceTaskRepository SequenceTaskRepository { get; }
    ISequenceTestItemRepository SequenceTestItemRepository { get; }
    ISessionLogRepository SessionLogRepository { get; }
    ISystemSettingRepository SystemSettingRepository { get; }
    ITestingRegulationRepository TestingRegulationRepository { get; }
    ITicketQuestionRepository TicketQuestionRepository { get; }
    ITicketRepository TicketRepository { get; }
    ITrainingGraphRepository TrainingGraphRepository { get; }
    ITrainingOptionRepository TrainingOptionRepository { get; }
    ITrainingRepository TrainingRepository { get; }
    ITrainingSchemaRepository TrainingSchemaRepository { get; }
    ITrainingSchemaStateRepository TrainingSchemaStateRepository { get; }
    IUserAlertRepository UserAlertRepository { get; }
    IUserRepository UserRepository { get; }
    IUserSubscriptionRepository UserSubscriptionRepository { get; }
    IApiSettingRepository ApiSettingRepository { get; }

    /// <summary>
    /// Open the transaction before any repository write: a write made earlier has already been
    /// saved, and a later rollback will not undo it.
    /// </summary>
    Task<IDbContextTransaction> BeginTransactionAsync();
}
