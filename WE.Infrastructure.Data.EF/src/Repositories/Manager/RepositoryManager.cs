/*
 * Exposes every data-layer store through one object built around a single WeContext. Each store
 * sits behind a Lazy<T> whose factory passes that context to the store's constructor, and the
 * context is also kept for starting transactions. Because all stores and BeginTransactionAsync act
 * on the same context, changes made through different stores share one change tracker and are
 * written together whenever that context saves. The properties can be read in any order. A
 * transaction begun here covers the context's later saves, whichever stores made the changes.
 */
using System;
using Microsoft.EntityFrameworkCore.Storage;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Logging;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Domain.Interfaces.Repositories.Settings;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Infrastructure.Data.EF.Repositories.Logging;
using WE.Infrastructure.Data.EF.Repositories.Settings;
using IApiSettingRepository = WE.Domain.Interfaces.Repositories.SystemSettings.IApiSettingRepository;

namespace WE.Infrastructure.Data.EF.Repositories.Manager
{
    /// <summary>
    /// Single access point to every store of the data layer; each store is built on first read of
    /// its property and then reused, so two reads of the same property within one manager return
    /// the same instance.
    /// </summary>
    public sealed class RepositoryManager : IRepositoryManager
    {
        /// <summary>
        /// Adding a store takes four matching edits: a Lazy field, a property on IRepositoryManager
        /// and here, and a factory in the constructor; a field left without a factory stays null
        /// and its property throws NullReferenceException on first read.
        /// </summary>
        private readonly Lazy<IAlertTemplateRepository> _lazyAlertTemplateRepository;
        /// <summary>
        /// The fields are readonly and assigned only in the constructor, so each Lazy wrapper, and
        /// therefore each cached store, is fixed for the life of the manager. Getting a different
        /// store instance means building a new manager.
        /// </summary>
        private readonly Lazy<IAnswerRepository> _lazyAnswerRepository;
        private readonly Lazy<IDepartmentDocumentRepository> _lazyDepartmentDocumentRepository;
        private readonly Lazy<IDepartmentRepository> _lazyDepartmentRepository;
        private readonly Lazy<IDocumentFileRepository> _lazyDocumentFileRepository;
        private readonly Lazy<IDocumentRepository> _lazyDocumentRepository;
        private readonly Lazy<ISystemLogRepository> _lazySystemLogRepository;
        private readonly Lazy<IInteractionLogRepository> _lazyInteractionLogRepository;
        private readonly Lazy<IFilialRepository> _lazyFilialRepository;
        private readonly Lazy<IGradeStatisticRepository> _lazyGradeStatisticRepository;
        private readonly Lazy<IGroupMemberRepository> _lazyGroupMemberRepository;
        private readonly Lazy<IGroupCourseRepository> _lazyGroupCourseRepository;
        private readonly Lazy<IGroupRepository> _lazyGroupRepository;
        private readonly Lazy<IInteractionSettingRepository> _lazyInteractionSettingRepository;
        private readonly Lazy<IModuleDocumentRepository> _lazyModuleDocumentRepository;
        private readonly Lazy<IModuleProgrammableTaskRepository> _lazyModuleProgrammableTaskRepository;
        private readonly Lazy<IModuleQuestionRepository> _lazyModuleQuestionRepository;
        private readonly Lazy<IModuleRepository> _lazyModuleRepository;
        private readonly Lazy<IModuleSequenceTaskRepository> _lazyModuleSequenceTaskRepository;
        private readonly Lazy<IModuleTrainingRepository> _lazyModuleTrainingRepository;
        private readonly Lazy<IPostRepository> _lazyPostRepository;
        private readonly Lazy<IProgrammableOptionRepository> _lazyProgrammableOptionRepository;
        private readonly Lazy<IProgrammableTaskRepository> _lazyProgrammableTaskRepository;
        private readonly Lazy<IProgrammableVariableRepository> _lazyProgrammableVariableRepository;
        private readonly Lazy<ICourseModuleRepository> _lazyCourseModuleRepository;
        private readonly Lazy<ICourseRepository> _lazyCourseRepository;
        private readonly Lazy<IProtocolAnswerRepository> _lazyProtocolAnswerRepository;
        private readonly Lazy<IProtocolProgrammableTaskRepository> _lazyProtocolProgrammableTaskRepository;
        private readonly Lazy<IProtocolQuestionRepository> _lazyProtocolQuestionRepository;
        private readonly Lazy<IProtocolRepository> _lazyProtocolRepository;
        private readonly Lazy<IProtocolSequenceAnswerRepository> _lazyProtocolSequenceAnswerRepository;
        private readonly Lazy<IProtocolSequenceItemRepository> _lazyProtocolSequenceItemRepository;
        private readonly Lazy<IProtocolThemeRepository> _lazyProtocolThemeRepository;
        private readonly Lazy<IProtocolTrainingRepository> _lazyProtocolTrainingRepository;
        private readonly Lazy<IQuestionRepository> _lazyQuestionRepository;
        private readonly Lazy<ISectionRepository> _lazySectionRepository;
        private readonly Lazy<ISequenceAnswerRepository> _lazySequenceAnswerRepository;
        private readonly Lazy<ISequenceGraphRepository> _lazySequenceGraphRepository;
        private readonly Lazy<ISequenceOptionRepository> _lazySequenceOptionRepository;
        private readonly Lazy<ISequenceTaskRepository> _lazySequenceTaskRepository;
        private readonly Lazy<ISequenceTestItemRepository> _lazySequenceTestItemRepository;
        private readonly Lazy<ISessionLogRepository> _lazySessionLogRepository;
        private readonly Lazy<ISystemSettingRepository> _lazySystemSettingRepository;
        private readonly Lazy<ITestingRegulationRepository> _lazyTestingRegulationRepository;
        private readonly Lazy<ITicketQuestionRepository> _lazyTicketQuestionRepository;
        private readonly Lazy<ITicketRepository> _lazyTicketRepository;
        private readonly Lazy<ITrainingGraphRepository> _lazyTrainingGraphRepository;
        private readonly Lazy<ITrainingOptionRepository> _lazyTrainingOptionRepository;
        private readonly Lazy<ITrainingRepository> _lazyTrainingRepository;
        private readonly Lazy<ITrainingSchemaRepository> _lazyTrainingSchemaRepository;
        private readonly Lazy<ITrainingSchemaStateRepository> _lazyTrainingSchemaStateRepository;
        private readonly Lazy<IUserAlertRepository> _lazyUserAlertRepository;
        private readonly Lazy<IUserRepository> _lazyUserRepository;
        /// <summary>
        /// The Lazy&lt;T&gt; constructor used below takes only a factory, which selects
        /// ExecutionAndPublication mode. Even when two threads read one property for the first time
        /// at once, its factory runs a single time and both threads get the same store.
        /// </summary>
        private readonly Lazy<IUserSubscriptionRepository> _lazyUserSubscriptionRepository;
        /// <summary>
        /// The alias in the usings decides which IApiSettingRepository this field refers to;
        /// removing the alias would leave the name unresolved or bound to another namespace's
        /// interface of the same name.
        /// </summary>
        private readonly Lazy<IApiSettingRepository> _lazyApiSettingRepository;

        /// <summary>
        /// This field is used only by BeginTransactionAsync. The factories capture the constructor
        /// parameter instead of this field, but both refer to the same object because the field is
        /// assigned once from that parameter. Nothing in this class disposes the context, so its
        /// lifetime stays with whoever supplied it.
        /// </summary>
        private readonly WeContext _dbContext;

        /// <summary>
        /// Starts a transaction on the shared context's database. Saves made through any store of
        /// this manager then run inside it, including stores first built after this call. The
        /// caller owns the returned transaction and must commit or roll it back and dispose it. EF
        /// Core throws InvalidOperationException if a second transaction is begun on the same
        /// context while one is still open.
        /// </summary>
        public Task<IDbContextTransaction> BeginTransactionAsync() => _dbContext.Database.BeginTransactionAsync();

        /// <summary>
        /// Each property reads Lazy.Value, which runs the factory once and returns the cached store
        /// on every later read.
        /// </summary>
        public IAlertTemplateRepository AlertTemplateRepository => _lazyAlertTemplateRepository.Value;

        /// <summary>
        /// Reading one property builds only its own store. For example, reading AnswerRepository
        /// and then CourseRepository runs exactly two factories and leaves every other store
        /// unbuilt.
        /// </summary>
        public IAnswerRepository AnswerRepository => _lazyAnswerRepository.Value;

        public IDepartmentDocumentRepository DepartmentDocumentRepository => _lazyDepartmentDocumentRepository.Value;

        public IDepartmentRepository DepartmentRepository => _lazyDepartmentRepository.Value;

        public IDocumentFileRepository DocumentFileRepository => _lazyDocumentFileRepository.Value;

        public IDocumentRepository DocumentRepository => _lazyDocumentRepository.Value;
        
        /// <summary>
        /// System and interaction log stores share the context with the domain stores, so log
        /// entries added here are saved, or lost, together with the rest of the unit of work when
        /// the context is saved or discarded.
        /// </summary>
        public ISystemLogRepository SystemLogRepository => _lazySystemLogRepository.Value;

        public IInteractionLogRepository InteractionLogRepository => _lazyInteractionLogRepository.Value;

        public IFilialRepository FilialRepository => _lazyFilialRepository.Value;

        public IGradeStatisticRepository GradeStatisticRepository => _lazyGradeStatisticRepository.Value;

        public IGroupMemberRepository GroupMemberRepository => _lazyGroupMemberRepository.Value;

        public IGroupCourseRepository GroupCourseRepository => _lazyGroupCourseRepository.Value;

        public IGroupRepository GroupRepository => _lazyGroupRepository.Value;

        public IInteractionSettingRepository InteractionSettingRepository => _lazyInteractionSettingRepository.Value;

        public IModuleDocumentRepository ModuleDocumentRepository => _lazyModuleDocumentRepository.Value;

        public IModuleProgrammableTaskRepository ModuleProgrammableTaskRepository => _lazyModuleProgrammableTaskRepository.Value;

        public IModuleQuestionRepository ModuleQuestionRepository => _lazyModuleQuestionRepository.Value;

        public IModuleRepository ModuleRepository => _lazyModuleRepository.Value;

        public IModuleSequenceTaskRepository ModuleSequenceTaskRepository => _lazyModuleSequenceTaskRepository.Value;

        public IModuleTrainingRepository ModuleTrainingRepository => _lazyModuleTrainingRepository.Value;

        public IPostRepository PostRepository => _lazyPostRepository.Value;

        public IProgrammableOptionRepository ProgrammableOptionRepository => _lazyProgrammableOptionRepository.Value;

        public IProgrammableTaskRepository ProgrammableTaskRepository => _lazyProgrammableTaskRepository.Value;

        public IProgrammableVariableRepository ProgrammableVariableRepository => _lazyProgrammableVariableRepository.Value;

        public ICourseModuleRepository CourseModuleRepository => _lazyCourseModuleRepository.Value;
        
        /// <summary>
        /// Because the context is shared, tracked entities are shared too, wherever the
        /// repositories use tracking queries. If a course is loaded through CourseRepository and
        /// changed in memory, a later tracked query for the same key through any store returns that
        /// changed instance, not the stored values.
        /// </summary>
        public ICourseRepository CourseRepository => _lazyCourseRepository.Value;

        public IProtocolAnswerRepository ProtocolAnswerRepository => _lazyProtocolAnswerRepository.Value;

        public IProtocolProgrammableTaskRepository ProtocolProgrammableTaskRepository => _lazyProtocolProgrammableTaskRepository.Value;

        public IProtocolQuestionRepository ProtocolQuestionRepository => _lazyProtocolQuestionRepository.Value;

        /// <summary>
        /// All these stores share one context, so their asynchronous calls must not overlap. EF
        /// Core rejects a second operation on a context while one is still running, so each call
        /// should be awaited before the next store is used.
        /// </summary>
        public IProtocolRepository ProtocolRepository => _lazyProtocolRepository.Value;

        public IProtocolSequenceAnswerRepository ProtocolSequenceAnswerRepository => _lazyProtocolSequenceAnswerRepository.Value;

        public IProtocolSequenceItemRepository ProtocolSequenceItemRepository => _lazyProtocolSequenceItemRepository.Value;

        public IProtocolThemeRepository ProtocolThemeRepository => _lazyProtocolThemeRepository.Value;

        public IProtocolTrainingRepository ProtocolTrainingRepository => _lazyProtocolTrainingRepository.Value;

        public IQuestionRepository QuestionRepository => _lazyQuestionRepository.Value;

        public ISectionRepository SectionRepository => _lazySectionRepository.Value;

        public ISequenceAnswerRepository SequenceAnswerRepository => _lazySequenceAnswerRepository.Value;

        public ISequenceGraphRepository SequenceGraphRepository => _lazySequenceGraphRepository.Value;

        public ISequenceOptionRepository SequenceOptionRepository => _lazySequenceOptionRepository.Value;

        public ISequenceTaskRepository SequenceTaskRepository => _lazySequenceTaskRepository.Value;

        public ISequenceTestItemRepository SequenceTestItemRepository => _lazySequenceTestItemRepository.Value;
      
        public ISessionLogRepository SessionLogRepository => _lazySessionLogRepository.Value;

        /// <summary>
        /// Setting stores also go through the shared context, so settings read here reflect
        /// entities already tracked by that context rather than a fresh query wherever the
        /// repository reads tracked entries.
        /// </summary>
        public ISystemSettingRepository SystemSettingRepository => _lazySystemSettingRepository.Value;

        /// <summary>
        /// The property adds no logic of its own. Any exception from the store's construction
        /// surfaces here, on the first read, and not when the manager is created.
        /// </summary>
        public ITestingRegulationRepository TestingRegulationRepository => _lazyTestingRegulationRepository.Value;

        public ITicketQuestionRepository TicketQuestionRepository => _lazyTicketQuestionRepository.Value;

        public ITicketRepository TicketRepository => _lazyTicketRepository.Value;

        public ITrainingGraphRepository TrainingGraphRepository => _lazyTrainingGraphRepository.Value;

        public ITrainingOptionRepository TrainingOptionRepository => _lazyTrainingOptionRepository.Value;

        public ITrainingRepository TrainingRepository => _lazyTrainingRepository.Value;

        public ITrainingSchemaRepository TrainingSchemaRepository => _lazyTrainingSchemaRepository.Value;

        public ITrainingSchemaStateRepository TrainingSchemaStateRepository => _lazyTrainingSchemaStateRepository.Value;

        public IUserAlertRepository UserAlertRepository => _lazyUserAlertRepository.Value;

        /// <summary>
        /// Instances are per manager. Two services handed the same manager that each read
        /// UserRepository receive one shared store, while two managers, even over the same context,
        /// each build their own.
        /// </summary>
        public IUserRepository UserRepository => _lazyUserRepository.Value;

        public IUserSubscriptionRepository UserSubscriptionRepository => _lazyUserSubscriptionRepository.Value;

        /// <summary>
        /// The property type is the aliased SystemSettings interface, which must match the member
        /// declared on IRepositoryManager for the interface to be implemented.
        /// </summary>
        public IApiSettingRepository ApiSettingRepository => _lazyApiSettingRepository.Value;

        /// <summary>
        /// The constructor only builds the factories; no store is created here, so a manager whose
        /// properties are never read costs no repository construction.
        /// </summary>
        public RepositoryManager(WeContext dbContext)
        {
            // The context is not checked for null. A null argument still produces a manager;
            // BeginTransactionAsync would then throw NullReferenceException, and each factory
            // would pass null on to its repository on first read.
            _dbContext = dbContext;
            // If a repository constructor throws, Lazy<T> caches that exception and rethrows it on
            // every later read of the same property for the life of this manager, so a failed
            // store cannot be retried without a new manager.
            _lazyAlertTemplateRepository =
                new Lazy<IAlertTemplateRepository>(() => new AlertTemplateRepository(dbContext));

            // Each lambda captures the dbContext parameter. Every store built by this manager
            // therefore gets the same context instance, however late its property is first read.
            _lazyAnswerRepository =
                new Lazy<IAnswerRepository>(() => new AnswerRepository(dbContext));

            _lazyDepartmentDocumentRepository =
                new Lazy<IDepartmentDocumentRepository>(() => new DepartmentDocumentRepository(dbContext));

            _lazyDepartmentRepository =
                new Lazy<IDepartmentRepository>(() => new DepartmentRepository(dbContext));

            _lazyDocumentFileRepository =
                new Lazy<IDocumentFileRepository>(() => new DocumentFileRepository(dbContext));

            _lazyDocumentRepository =
                new Lazy<IDocumentRepository>(() => new DocumentRepository(dbContext));

            // The factories take only the context, because Lazy<T> passes no arguments to its
            // factory. Any further dependency a store needed would have to come into this
            // constructor and be captured in the lambda here.
            _lazySystemLogRepository =
                new Lazy<ISystemLogRepository>(() => new SystemLogRepository(dbContext));

            _lazyFilialRepository =
                new Lazy<IFilialRepository>(() => new FilialRepository(dbContext));

            _lazyGradeStatisticRepository =
                new Lazy<IGradeStatisticRepository>(() => new GradeStatisticRepository(dbContext));

            _lazyGroupMemberRepository =
                new Lazy<IGroupMemberRepository>(() => new GroupMemberRepository(dbContext));

            _lazyGroupCourseRepository =
                new Lazy<IGroupCourseRepository>(() => new GroupCourseRepository(dbContext));

            _lazyGroupRepository =
                new Lazy<IGroupRepository>(() => new GroupRepository(dbContext));

            _lazyInteractionSettingRepository =
                new Lazy<IInteractionSettingRepository>(() => new InteractionSettingRepository(dbContext));

            _lazyModuleDocumentRepository =
                new Lazy<IModuleDocumentRepository>(() => new ModuleDocumentRepository(dbContext));

            _lazyModuleProgrammableTaskRepository =
                new Lazy<IModuleProgrammableTaskRepository>(() => new ModuleProgrammableTaskRepository(dbContext));

            _lazyModuleQuestionRepository =
                new Lazy<IModuleQuestionRepository>(() => new ModuleQuestionRepository(dbContext));

            _lazyModuleRepository =
                new Lazy<IModuleRepository>(() => new ModuleRepository(dbContext));

            _lazyModuleSequenceTaskRepository =
                new Lazy<IModuleSequenceTaskRepository>(() => new ModuleSequenceTaskRepository(dbContext));

            _lazyModuleTrainingRepository =
                new Lazy<IModuleTrainingRepository>(() => new ModuleTrainingRepository(dbContext));

            _lazyPostRepository =
                new Lazy<IPostRepository>(() => new PostRepository(dbContext));

            _lazyProgrammableOptionRepository =
                new Lazy<IProgrammableOptionRepository>(() => new ProgrammableOptionRepository(dbContext));

            _lazyProgrammableTaskRepository =
                new Lazy<IProgrammableTaskRepository>(() => new ProgrammableTaskRepository(dbContext));

            _lazyProgrammableVariableRepository =
                new Lazy<IProgrammableVariableRepository>(() => new ProgrammableVariableRepository(dbContext));

            // A factory that runs after the context has been disposed still hands that disposed
            // context to the new store. EF Core then throws ObjectDisposedException when the store
            // first uses it, not when the property is read.
            _lazyCourseModuleRepository =
                new Lazy<ICourseModuleRepository>(() => new CourseModuleRepository(dbContext));

            _lazyCourseRepository =
                new Lazy<ICourseRepository>(() => new CourseRepository(dbContext));

            _lazyProtocolAnswerRepository =
                new Lazy<IProtocolAnswerRepository>(() => new ProtocolAnswerRepository(dbContext));

            _lazyProtocolProgrammableTaskRepository =
                new Lazy<IProtocolProgrammableTaskRepository>(() => new ProtocolProgrammableTaskRepository(dbContext));

            _lazyProtocolQuestionRepository =
                new Lazy<IProtocolQuestionRepository>(() => new ProtocolQuestionRepository(dbContext));

            _lazyProtocolRepository =
                new Lazy<IProtocolRepository>(() => new ProtocolRepository(dbContext));

            _lazyProtocolSequenceAnswerRepository =
                new Lazy<IProtocolSequenceAnswerRepository>(() => new ProtocolSequenceAnswerRepository(dbContext));

            _lazyProtocolSequenceItemRepository =
                new Lazy<IProtocolSequenceItemRepository>(() => new ProtocolSequenceItemRepository(dbContext));

            _lazyProtocolThemeRepository =
                new Lazy<IProtocolThemeRepository>(() => new ProtocolThemeRepository(dbContext));

            _lazyProtocolTrainingRepository =
                new Lazy<IProtocolTrainingRepository>(() => new ProtocolTrainingRepository(dbContext));

            _lazyQuestionRepository =
                new Lazy<IQuestionRepository>(() => new QuestionRepository(dbContext));

            _lazySectionRepository =
                new Lazy<ISectionRepository>(() => new SectionRepository(dbContext));

            _lazySequenceAnswerRepository =
                new Lazy<ISequenceAnswerRepository>(() => new SequenceAnswerRepository(dbContext));

            _lazySequenceGraphRepository =
                new Lazy<ISequenceGraphRepository>(() => new SequenceGraphRepository(dbContext));

            _lazySequenceOptionRepository =
                new Lazy<ISequenceOptionRepository>(() => new SequenceOptionRepository(dbContext));

            _lazySequenceTaskRepository =
                new Lazy<ISequenceTaskRepository>(() => new SequenceTaskRepository(dbContext));

            _lazySequenceTestItemRepository =
                new Lazy<ISequenceTestItemRepository>(() => new SequenceTestItemRepository(dbContext));

            _lazySessionLogRepository =
                new Lazy<ISessionLogRepository>(() => new SessionLogRepository(dbContext));

            // This field is declared beside the system log field but assigned here, near the end
            // of the constructor. The order of these assignments has no effect, because no lambda
            // runs until a property is read after the constructor has returned.
            _lazyInteractionLogRepository =
                new Lazy<IInteractionLogRepository>(() => new InteractionLogRepository(dbContext));

            _lazySystemSettingRepository =
                new Lazy<ISystemSettingRepository>(() => new SystemSettingRepository(dbContext));

            _lazyTestingRegulationRepository =
                new Lazy<ITestingRegulationRepository>(() => new TestingRegulationRepository(dbContext));

            _lazyTicketQuestionRepository =
                new Lazy<ITicketQuestionRepository>(() => new TicketQuestionRepository(dbContext));

            _lazyTicketRepository =
                new Lazy<ITicketRepository>(() => new TicketRepository(dbContext));

            _lazyTrainingGraphRepository =
                new Lazy<ITrainingGraphRepository>(() => new TrainingGraphRepository(dbContext));

            _lazyTrainingOptionRepository =
                new Lazy<ITrainingOptionRepository>(() => new TrainingOptionRepository(dbContext));

            // The lambda's result is typed by the Lazy<T> argument, so any class implementing the
            // field's interface could be built here. Switching a store's implementation only
            // changes this one factory, and callers that see the interface property are
            // unaffected.
            _lazyTrainingRepository =
                new Lazy<ITrainingRepository>(() => new TrainingRepository(dbContext));

            _lazyTrainingSchemaRepository =
                new Lazy<ITrainingSchemaRepository>(() => new TrainingSchemaRepository(dbContext));

            _lazyTrainingSchemaStateRepository =
                new Lazy<ITrainingSchemaStateRepository>(() => new TrainingSchemaStateRepository(dbContext));

            _lazyUserAlertRepository =
                new Lazy<IUserAlertRepository>(() => new UserAlertRepository(dbContext));

            // Once built, a store is held by its Lazy field for as long as the manager lives. It
            // is released only when the manager itself becomes unreachable, and it keeps its
            // reference to the shared context until then.
            _lazyUserRepository =
                new Lazy<IUserRepository>(() => new UserRepository(dbContext));

            _lazyUserSubscriptionRepository =
                new Lazy<IUserSubscriptionRepository>(() => new UserSubscriptionRepository(dbContext));

            // This factory builds ApiSettingRepository from the imported Settings namespace, while
            // the interface type comes through the alias pointing at the SystemSettings namespace;
            // a repository added to either namespace under the same name would make the plain type
            // names ambiguous.
            _lazyApiSettingRepository =
                new Lazy<IApiSettingRepository>(() => new ApiSettingRepository(dbContext));
        }
    }
}
