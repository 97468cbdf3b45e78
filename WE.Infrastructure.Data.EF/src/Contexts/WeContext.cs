/*
 * EF Core context for the whole domain. It exposes one DbSet per entity, builds the model from
 * every IEntityTypeConfiguration in this assembly plus seed data, and creates the database when it
 * is missing. Each new instance checks whether the database exists. The model itself is built once
 * and cached by EF Core for the context type, so OnModelCreating does not run again for every
 * instance.
 */
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Entities.Settings;

namespace WE.Infrastructure.Data.EF.Contexts;

public sealed class WeContext : DbContext
{
    /// <summary>
    /// All provider and connection settings arrive in the options, because the class has no
    /// OnConfiguring of its own.
    /// </summary>
    public WeContext(DbContextOptions options) : base(options)
    {
        // EnsureCreated builds the database and all its tables from the model only if the database
        // is missing. An existing database is left as is, so later model changes, such as new
        // length caps or delete rules, never reach it.
        Database.EnsureCreated();
    }

    /// <summary>
    /// The null! initializers only silence nullable warnings, because DbContext assigns these DbSet
    /// properties itself when the instance is constructed.
    /// </summary>
    public DbSet<AlertTemplate> AlertTemplates { get; set; } = null!;
    public DbSet<Answer> Answers { get; set; } = null!;
    public DbSet<Department> Departments { get; set; } = null!;
    public DbSet<DepartmentDocument> DepartmentDocuments { get; set; } = null!;
    public DbSet<Document> Documents { get; set; } = null!;
    public DbSet<DocumentFile> DocumentFiles { get; set; } = null!;
    public DbSet<SystemLog> SystemLogs { get; set; } = null!;
    public DbSet<Filial> Filials { get; set; } = null!;
    public DbSet<Group> Groups { get; set; } = null!;
    public DbSet<InteractionSetting> InteractionSettings { get; set; } = null!;
    public DbSet<Module> Modules { get; set; } = null!;
    public DbSet<ModuleDocument> ModuleDocuments { get; set; } = null!;
    public DbSet<ModuleQuestion> ModuleQuestions { get; set; } = null!;
    public DbSet<ModuleSequenceTask> ModuleSequenceTasks { get; set; } = null!;
    public DbSet<ModuleProgrammableTask> ModuleProgrammableTasks { get; set; } = null!;
    public DbSet<ModuleTraining> ModuleTrainings { get; set; } = null!;
    public DbSet<Post> Posts { get; set; } = null!;
    public DbSet<Program> Programs { get; set; } = null!;
    public DbSet<GroupProgram> GroupPrograms { get; set; } = null!;
    public DbSet<ProgrammableTask> ProgrammableTasks { get; set; } = null!;
    public DbSet<ProgrammableOption> ProgrammableOptions { get; set; } = null!;
    public DbSet<ProgrammableVariable> ProgrammableVariables { get; set; } = null!;
    public DbSet<ProgramModule> ProgramModules { get; set; } = null!;
    public DbSet<Protocol> Protocols { get; set; } = null!;
    public DbSet<ProtocolTheme> ProtocolThemes { get; set; } = null!;
    public DbSet<ProtocolTraining> ProtocolTrainings { get; set; } = null!;
    public DbSet<ProtocolProgrammableTask> ProtocolProgrammableTasks { get; set; } = null!;
    public DbSet<ProtocolQuestion> ProtocolQuestions { get; set; } = null!;
    public DbSet<ProtocolAnswer> ProtocolAnswers { get; set; } = null!;
    public DbSet<ProtocolSequenceItem> ProtocolSequenceItems { get; set; } = null!;
    public DbSet<ProtocolSequenceAnswer> ProtocolSequenceAnswers { get; set; } = null!;
    public DbSet<Question> Questions { get; set; } = null!;
    public DbSet<Section> Sections { get; set; } = null!;
    public DbSet<GradeStatistic> GradeStatistics { get; set; } = null!;
    public DbSet<SequenceTask> SequenceTasks { get; set; } = null!;
    public DbSet<SequenceTestItem> SequenceTestItems { get; set; } = null!;
    public DbSet<SequenceAnswer> SequenceAnswers { get; set; } = null!;
    public DbSet<SequenceOption> SequenceOptions { get; set; } = null!;
    public DbSet<SequenceGraph> SequenceGraphs { get; set; } = null!;
    public DbSet<SessionLog> SessionLogs { get; set; } = null!;
    /// <summary>
    /// For entities without an explicit ToTable, the property name sets the default table name.
    /// InteractionLog would then map to SystemInteractionLogs, and ApiSetting to a singular
    /// ApiSetting table.
    /// </summary>
    public DbSet<InteractionLog> SystemInteractionLogs { get; set; } = null!;
    public DbSet<SystemSetting> SystemSettings { get; set; } = null!;
    public DbSet<Ticket> Tickets { get; set; } = null!;
    public DbSet<Training> Trainings { get; set; } = null!;
    public DbSet<TrainingOption> TrainingOptions { get; set; } = null!;
    public DbSet<TrainingSchema> TrainingSchemas { get; set; } = null!;
    public DbSet<TrainingGraph> TrainingGraphs { get; set; } = null!;
    public DbSet<TrainingSchemaState> TrainingSchemaStates { get; set; } = null!;
    public DbSet<TicketQuestion> TicketQuestions { get; set; } = null!;
    public DbSet<TestingRegulation> TestingRegulations { get; set; } = null!;
    public DbSet<User> Users { get; set; } = null!;
    public DbSet<UserAlert> UserAlerts { get; set; } = null!;
    public DbSet<GroupMember> GroupMembers { get; set; } = null!;
    public DbSet<UserSubscription> UserSubscriptions { get; set; } = null!;
    public DbSet<ApiSetting> ApiSetting { get; set; } = null!;


    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Registers every IEntityTypeConfiguration class in this assembly, including the internal
        // Db*Configuration classes, so a new configuration is picked up without being listed here.
        builder.ApplyConfigurationsFromAssembly(typeof(WeContext).Assembly);

        // Seed gets the builder only after all configurations are applied, so it works on the
        // already configured keys, columns and relationships.
        DbDataInitialization.Seed(builder);

        base.OnModelCreating(builder);
    }
}
