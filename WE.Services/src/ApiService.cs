/*
 * Serves requests from external systems, identified by a secret key, for protocols, filials,
 * courses and documents. Each public method runs the same steps in the same order: it adds a
 * running log entry under the caller's taskId, looks up the calling system by its key, reads data
 * through the repository manager, marks the entry completed with the system's name and returns the
 * rows mapped to DTOs. Any exception, including an unknown key, is written to that same entry and
 * then rethrown. Non-empty keys reach the log only through MaskSecret. The list queries start from
 * an always-true predicate and add one condition for each filter that was given.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Api;
using WE.Services.Mapper;

namespace WE.Services;

/// <inheritdoc cref="IApiService" />
public sealed class ApiService : IApiService
{
    /// <summary>
    /// The only dependency: the log, API setting, protocol, filial, course and document
    /// repositories are all reached through it.
    /// </summary>
    private readonly IRepositoryManager _repositoryManager;

    public ApiService(IRepositoryManager repositoryManager)
    {
        // Fails at construction rather than at the first request, where the catch block would
        // itself need the manager to record the error.
        _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
    }

    /// <summary>
    /// Null and empty come back unchanged, so the log still shows whether a key was sent at all,
    /// and any other value becomes "***"; for example, "abc123" is logged as "***".
    /// </summary>
    private static string? MaskSecret(string? secret) => string.IsNullOrEmpty(secret) ? secret : "***";

    /// <summary>
    /// Only checks that the key belongs to a known system, and nothing is returned, so the result
    /// is the completed log entry that carries the system's name.
    /// </summary>
    public async Task TestingApiAsync(Guid taskId, string? clientSecret)
    {
        // The Run entry is added before the key lookup so that a rejected key is still recorded
        // against taskId.
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}",
                    "Тестирование API Системы",
                    "Внешняя система"));

            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            // A missing system becomes an ordinary Exception, which the catch below records and
            // rethrows like any other failure.
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");

            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            // A bare throw keeps the original stack trace, so the caller sees the same exception
            // after it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Returns one protocol header by id, after the same key check and logging as the other
    /// methods.
    /// </summary>
    public async Task<ProtocolHeaderDto> GetProtocolByIdAsync(Guid id, Guid taskId, string? clientSecret)
    {
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}; Код: {id}",
                    "Получение протокола контроля по коду",
                    "Внешняя система"));

            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");
            
            // Runs only after the key check has passed, so a request with an unknown key never
            // reads protocol data.
            var protocol = await _repositoryManager.ProtocolRepository.GetProtocolHeaderAsync(id);
            
            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);

            // Mapping runs after the entry is marked completed; an exception thrown here still
            // reaches the catch and moves the entry to the exception state.
            return ServiceMapper.Mapper.Map<ProtocolHeaderDto>(protocol);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            throw;
        }
    }

    /// <summary>
    /// Every filter is optional: a null or empty argument adds no condition, and all the conditions
    /// that are added must hold together.
    /// </summary>
    public async Task<IReadOnlyList<ProtocolTableDto>> GetProtocolsAsync(Guid? organizationalId, string? fio, string? course, DateTime? periodStart, DateTime? periodEnd, Guid taskId, string? clientSecret)
    {
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}; Структурная единица: {organizationalId}; " +
                    $"ФИО: {fio}; Курс: {course}; Период (UTC): {periodStart}-{periodEnd}",
                    "Получение протоколов контроля",
                    "Внешняя система"));

            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");

            // Фильтр
            var predicate = PredicateBuilder.True<Domain.Core.Entities.Protocol>();
            // Applied on every call, so debug-testing and self-testing protocols never appear in
            // the result, whatever the filters are.
            predicate = predicate.And(m => m.ControlType != Domain.Core.Enums.ControlType.DebugTesting && m.ControlType != Domain.Core.Enums.ControlType.SelfTesting);
            
            // The lambda reads organizationalId.Value, which HasValue has already guaranteed.
            if (organizationalId.HasValue)
                predicate = predicate.And(m => m.FilialId == organizationalId.Value);
            
            if (!string.IsNullOrEmpty(fio))
            {
                // The parameter is reassigned before the lambda is built because the expression
                // captures the variable and so uses the trimmed, lowercased value. Both sides are
                // lowercased, so " ABC " becomes "abc" and matches the name "xAbCy".
                fio = fio.Trim().ToLower();
                predicate = predicate.And(m => m.Name.ToLower().Contains(fio));
            }

            if (!string.IsNullOrEmpty(course))
            {
                course = course.Trim().ToLower();
                // Same case-insensitive substring match as for fio, applied to ProgramName.
                predicate = predicate.And(m => m.ProgramName.ToLower().Contains(course));
            }

            // Both bounds are inclusive. A period whose end falls at midnight therefore leaves out
            // protocols dated later that same day.
            if (periodStart.HasValue)
                predicate = predicate.And(m => m.DateTesting >= periodStart);
            
            if (periodEnd.HasValue)
                predicate = predicate.And(m => m.DateTesting <= periodEnd);

            // Получение данных
            var rows = await _repositoryManager.ProtocolRepository.GetProtocolsAsync(predicate, o => o.OrderByDescending(x => x.DateTesting));
            
            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);

            // The repository was given descending DateTesting order, so the newest protocols come
            // first in the rows.
            return ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolTableDto>>(rows);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            throw;
        }
    }
    
    /// <summary>
    /// Returns every filial with no filter, ordered by ParentId, then Num, then Name.
    /// </summary>
    public async Task<IReadOnlyList<FilialDto>> GetFilialsAsync(Guid taskId, string? clientSecret)
    {
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}",
                    "Получение структурных единиц",
                    "Внешняя система"));
            
            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");
            
            // Получение данных
            var rows = await _repositoryManager.FilialRepository.GetFilialsAsync(o => o.OrderBy(x => x.ParentId).ThenBy(x => x.Num).ThenBy(x => x.Name));
            
            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);
            
            return ServiceMapper.Mapper.Map<IReadOnlyList<FilialDto>>(rows);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            throw;
        }
    }

    /// <summary>
    /// Lists non-internal courses, optionally narrowed by unit and a case-insensitive name
    /// fragment.
    /// </summary>
    public async Task<IReadOnlyList<CourseTableDto>> GetCoursesAsync(Guid? organizationalId, string? name, Guid taskId, string? clientSecret)
    {
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}; Структурная единица: {organizationalId}; " +
                    $"Курс: {name}",
                    "Получение учебных курсов",
                    "Внешняя система"));

            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");
            
            // Фильтр
            var predicate = PredicateBuilder.True<Domain.Core.Entities.Program>();
            // Always applied: internal programs are never exposed to external systems.
            predicate = predicate.And(m => !m.Internal);
            
            if (organizationalId.HasValue)
                predicate = predicate.And(m => m.FilialId == organizationalId.Value);
            
            if (!string.IsNullOrEmpty(name))
            {
                // Reassigned before the lambda for the same reason as fio, so the match ignores
                // case and surrounding spaces.
                name = name.Trim().ToLower();
                predicate = predicate.And(m => m.Name.ToLower().Contains(name));
            }

            // Получение данных
            var rows = await _repositoryManager.CourseRepository.GetCoursesAsync(predicate, o=> o.OrderBy(x => x.Num).ThenBy(x => x.Name));
            
            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);

            return ServiceMapper.Mapper.Map<IReadOnlyList<CourseTableDto>>(rows);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            throw;
        }
    }

    /// <summary>
    /// Lists documents, optionally narrowed by unit and a case-insensitive name fragment.
    /// </summary>
    public async Task<IReadOnlyList<DocumentTableDto>> GetDocumentsAsync(Guid? organizationalId, string? name, Guid taskId, string? clientSecret)
    {
        try
        {
            // Добавление лога
            await _repositoryManager.InteractionLogRepository.AddAsync(
                new InteractionLog(
                    taskId,
                    InteractionResultType.Run.Description(),
                    $"Ключ безопасности: {MaskSecret(clientSecret)}; Структурная единица: {organizationalId}; " +
                    $"Документ: {name}",
                    "Получение документов",
                    "Внешняя система"));

            // Поиск внешней системы
            var externalSystem = await _repositoryManager.ApiSettingRepository.GetApiSettingBySecretKeyAsync(clientSecret);
            if (externalSystem == null)
                throw new Exception("Предоставленный ключ безопасности недействителен, укажите новый ключ или обратитесь в службу поддержки");
            
            // Фильтр
            var predicate = PredicateBuilder.True<Domain.Core.Entities.Document>();
            // A document is dropped if either it or its section is internal. A visible document
            // inside an internal section is therefore hidden too.
            predicate = predicate.And(m => !m.Internal && !m.Section.Internal);
            
            if (organizationalId.HasValue)
                predicate = predicate.And(m => m.Section.FilialId == organizationalId.Value);
            
            if (!string.IsNullOrEmpty(name))
            {
                name = name.Trim().ToLower();
                // Same case-insensitive substring match as for courses, applied to the document
                // name.
                predicate = predicate.And(m => m.Name.ToLower().Contains(name));
            }

            // Получение данных
            var rows = await _repositoryManager.DocumentRepository.GetDocumentsAsync(predicate, o=> o.OrderBy(x => x.Num).ThenBy(x => x.Name));
            
            // Изменение по взаимодействию
            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed, externalSystem.Name);

            // Results are sorted by Num, then Name, as set in the repository call above.
            return ServiceMapper.Mapper.Map<IReadOnlyList<DocumentTableDto>>(rows);
        }
        catch (Exception e)
        {
            // Запись информации об ошибке
            await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, e);
            // Rethrown after logging so that the caller still receives the failure.
            throw;
        }
    }
}
