/*
 * Serves the sequence side of the designer: it lists, reads, creates, updates and deletes
 * sequences, replaces their tasks, news links and dictionary links, reports and filters result
 * statistics, saves scores and checks task transitions. Data is read through the _unitOfWork
 * repositories, shaped with LINQ, and mapped into response DTOs by AutoMapper mappers that the
 * constructor builds from one shared configuration. Write operations check the current user's
 * rights with _securityService before any change. The transition check first rebuilds statistics
 * with the calculator service over a white list of related sequences taken from the cache, checks
 * each earlier task's rule, and only then closes duplicate module results.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using WE.Common.DTOs.Dictionary;
using WE.Common.DTOs.Errors;
using WE.Common.DTOs.Sequence;
using WE.Common.DTOs.SequenceTestResultControl;
using WE.Common.DTOs.Statistics;
using WE.Common.Enums.Constants;
using WE.Common.Enums.Errors;
using WE.Common.Responses.Base;
using WE.Common.Services.Interfaces.DomainCore;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Validation;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
  #region Получение списка

  /// <summary>
  /// Builds one composed query over all sequences. Filters are combined with AND, and a null filter
  /// or a null field adds no condition. Ordering is applied only when sorting is given. The query,
  /// together with the paging parameters, then goes to the list response mapper, which produces the
  /// page.
  /// </summary>
  public async Task<ListResponse<SequenceShortDTO>> GetAsync(SequenceFilterDTO? filter,
    SortingOptionsBaseDTO<SequenceSortEnum>? sorting, PagingParametersDTO? pagingParams)
  {
    IQueryable<Sequence>? model = await _unitOfWork.SequenceRepository.GetAllAsync();

    if (filter is not null)
    {
      // Both sides are lowercased, so a filter "abc" matches a name such as "xABCy".
      if (filter.Name is not null)
        model = model.Where(x => x.Name!.ToLower().Contains(filter.Name.ToLower()));

      if (filter.SequenceType is not null)
        model = model.Where(x => x.SequenceType == filter.SequenceType);

      // если фильтруем по филиалу
      if (filter.FilialGuid is not null)
      {
        // The filial filter accepts the chosen filial and every filial reached through its
        // InnerFilialAccess links. For example, filial 5 with links to 7 and 9 gives [7, 9, 5],
        // and a sequence is kept only if its FilialNum is one of those.
        var filialInfo = await _unitOfWork.FilialRepository.GetByGuidAsync((Guid)filter.FilialGuid);
        var filialNumbers = filialInfo.InnerFilialAccess.Select(f => f.FilialAccess.Number).Append(filialInfo.Number)
          .ToArray();

        model = model.Where(x => filialNumbers.Contains(x.FilialNum));
      }
    }

    if (sorting is not null)
    {
      // SortColumn is lowercased before the match, so only constants written in lower case can
      // ever match. A null or unknown column falls to the last arm, which orders by Num
      // descending.
      model = sorting.SortColumn?.ToLower() switch
      {
        SequenceConstants.Number => sorting.IsAscending
          ? model.OrderBy(m => m.Num)
          : model.OrderByDescending(m => m.Num),

        SequenceConstants.Name => sorting.IsAscending
          ? model.OrderBy(m => m.Name)
          : model.OrderByDescending(m => m.Name),

        SequenceConstants.Filial => sorting.IsAscending
          ? model.OrderBy(m => m.Filial.Name)
          : model.OrderByDescending(m => m.Filial.Name),

        SequenceConstants.Internal => sorting.IsAscending
          ? model.OrderBy(m => m.Internal)
          : model.OrderByDescending(m => m.Internal),

        SequenceConstants.SequenceType => sorting.IsAscending
          ? model.OrderBy(m => m.SequenceType)
          : model.OrderByDescending(m => m.SequenceType),

        SequenceConstants.DateTimeChange => sorting.IsAscending
          ? model.OrderBy(m => m.DateOfChange)
          : model.OrderByDescending(m => m.DateOfChange),

        SequenceConstants.User => sorting.IsAscending
          ? model.OrderBy(m => m.UserHasChanged)
          : model.OrderByDescending(m => m.UserHasChanged),

        SequenceConstants.NumTestItem => sorting.IsAscending
          ? model.OrderBy(m => m.TestItems.Count)
          : model.OrderByDescending(m => m.TestItems.Count),

        SequenceConstants.NumTask => sorting.IsAscending
          ? model.OrderBy(m => m.Tasks.Count)
          : model.OrderByDescending(m => m.Tasks.Count),

        SequenceConstants.NumModules => sorting.IsAscending
          ? model.OrderBy(m => m.Modules.Count)
          : model.OrderByDescending(m => m.Modules.Count),

        SequenceConstants.NumOptions => sorting.IsAscending
          ? model.OrderBy(m => m.Options.Count)
          : model.OrderByDescending(m => m.Options.Count),

        _ => model.OrderByDescending(m => m.Num)
      };
    }

    // The mapper receives the query with its filters and order already attached and applies
    // pagingParams when it builds the list response.
    var response = _sequenceShortListResponseMapper.CreateResponse(model, pagingParams);

    return response;
  }

  #endregion

  #region Получение одного

  /// <summary>
  /// An empty guid returns a response whose Value is unset. Otherwise the entity is mapped, its
  /// four child-collection counts are filled in, and the access level is adjusted.
  /// </summary>
  public async Task<SingleResponse<SequenceDTO>> GetByIdAsync(Guid id)
  {
    var response = new SingleResponse<SequenceDTO>();

    if (id == Guid.Empty)
      return response;

    var current = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);

    response.Value = _sequenceMapper.Map<SequenceDTO>(current);
    response.Value.NumTestItems = current.TestItems.Count;
    response.Value.NumTasks = current.Tasks.Count;
    response.Value.NumModules = current.Modules.Count;
    response.Value.NumOptions = current.Options.Count;

    // The access level mapped from the entity is intersected with the current user's access level
    // for the Sequence page, and that result replaces it in the DTO.
    var access = _accessLevelService.GetCurrentUserAccessLevelPage(nameof(Sequence));
    response.Value.AccessLevel = _accessLevelService.IntersectAccessLevels(response.Value.AccessLevel, access);

    return response;
  }

  #endregion

  #region Получение модулей, сопоставленных к тесту

  /// <summary>
  /// An empty id leaves Value null. Any other id gets an empty list first, so a sequence with no
  /// tasks returns an empty list, not a null one.
  /// </summary>
  public async Task<ListResponse<SequenceModuleDTO>> GetSequenceModules(Guid id)
  {
    var response = new ListResponse<SequenceModuleDTO>();

    if (id == Guid.Empty)
      return response;

    response.Value = new();

    var current = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);

    // Modules are collected across all tasks, so a module linked from two tasks appears twice. Its
    // option count, slide count and name are copied from the linked Module.
    foreach (var sequenceModule in current.Tasks.SelectMany(sequenceTask => sequenceTask.Modules))
    {
      var sequenceModuleDTO = _sequenceModuleMapper.Map<SequenceModuleDTO>(sequenceModule);
      sequenceModuleDTO.NumOptions = sequenceModule.Module.Options.Count;
      sequenceModuleDTO.NumSlides = sequenceModule.Module.Slides.Count;
      sequenceModuleDTO.ModuleName = sequenceModule.Module.Name;
      response.Value.Add(sequenceModuleDTO);
    }

    return response;
  }

  #endregion

  #region Получение модулей, не сопоставленных к тесту

  /// <summary>
  /// Lists modules that belong to the sequence's filial or to a filial reachable through its
  /// InnerFilialAccess, and that no task of this sequence links yet. This method has no empty-guid
  /// guard.
  /// </summary>
  public async Task<ListResponse<ModuleDTO>> GetNotSequenceModules(Guid sequenceId)
  {
    var response = new ListResponse<ModuleDTO>();
    response.Value = new();

    var allModules = _unitOfWork.ModuleRepository.GetAll();

    var sequence = await _unitOfWork.SequenceRepository.GetByGuidAsync(sequenceId);
    var filialAccess = sequence.Filial.InnerFilialAccess.Select(f => f.FilialAccess);
    var filialNumbers = filialAccess.Select(f => f.Number).Append(sequence.Filial.Number).ToList();

    var sequenceModules = sequence.Tasks.SelectMany(sequenceTask => sequenceTask.Modules);
    var modules = sequenceModules.Select(sequenceModule => sequenceModule.Module).ToList();

    // The exclusion compares each module object with the modules reached through the sequence's
    // tasks. The filial condition uses the same "own filial plus linked filials" number list as
    // GetAsync.
    var filteredModules = allModules
      .Where(m =>
        filialNumbers.Contains(m.FilialNum) &&
        !modules.Contains(m)
      );

    foreach (var module in filteredModules)
    {
      var mappedModule = _moduleMapper.Map<ModuleDTO>(module);
      mappedModule.FilialName = module.Filial.Name;
      mappedModule.NumOptions = module.Options.Count;
      mappedModule.NumSlides = module.Slides.Count;

      response.Value.Add(mappedModule);
    }

    return response;
  }

  #endregion

  #region Добавление

  /// <summary>
  /// The steps run in a fixed order: the editItem permission check, the null guard, the Designer
  /// validator, and only then building and adding the entity. A failed permission check returns an
  /// AccessDenied error before the dto is read.
  /// </summary>
  public async Task<SingleResponse<SequenceDTO>> CreateAsync(SequenceDTO? dto)
  {
    #region Валидация

    var access = await _securityService.HasAccess(nameof(Sequence), "editItem");

    if (!access)
    {
      return new SingleResponse<SequenceDTO>
      {
        OperationResult = OperationResult.Error,
        Errors = new List<ErrorDTO>()
        {
          new ErrorDTO()
          {
            ErrorCode = ErrorCodeDictionary.AccessDenied,
            ErrorMessage = "Access denied to current user"
          }
        }
      };
    }

    // A null dto, or a dto without Filial, returns a default response with no Value and no errors.
    if (dto?.Filial is null)
      return new SingleResponse<SequenceDTO>();

    // The validator is chosen by the Designer key, and the dto is passed as object. Any validation
    // errors are returned unchanged with an Error result.
    var validationResult =
      await _servicesValidationProvider.GetValidator(ServiceValidationKeyNames.Designer)
        .ValidateAsync(dto as object);

    if (!validationResult.IsSuccess)
    {
      return new SingleResponse<SequenceDTO>
      {
        OperationResult = OperationResult.Error,
        Errors = validationResult.Errors
      };
    }

    #endregion

    // The new entity gets a fresh Uid and is stamped with the current user's login and local time.
    // The returned DTO is mapped straight from this entity, so its child counts are not filled in
    // here.
    var newEntity = new Sequence
    {
      Name = dto!.Name,
      Uid = Guid.NewGuid(),
      SequenceType = dto.SequenceType,
      Internal = dto.Internal,
      Description = dto.Description,

      Filial = await _unitOfWork.FilialRepository.GetByGuidAsync(dto.Filial.Guid),
      UserHasChanged = _securityService.CurrentUserDto.Login,
      DateOfChange = DateTime.Now
    };

    await _unitOfWork.SequenceRepository.AddAsync(newEntity);
    var current = _sequenceMapper.Map<SequenceDTO>(newEntity);

    return new SingleResponse<SequenceDTO>
    {
      Value = current
    };
  }

  #endregion

  #region Обновление

  /// <summary>
  /// Runs the same permission check, null guard and validation as CreateAsync, then overwrites the
  /// editable fields of the stored sequence. The counts are computed after UpdateAsync, from the
  /// entity's current collections.
  /// </summary>
  public async Task<SingleResponse<SequenceDTO>> UpdateAsync(SequenceDTO? dto)
  {
    #region Валидация

    var access = await _securityService.HasAccess(nameof(Sequence), "editItem");

    if (!access)
    {
      return new SingleResponse<SequenceDTO>
      {
        OperationResult = OperationResult.Error,
        Errors = new List<ErrorDTO>()
        {
          new ErrorDTO()
          {
            ErrorCode = ErrorCodeDictionary.AccessDenied,
            ErrorMessage = "Access denied to current user"
          }
        }
      };
    }

    if (dto?.Filial is null)
      return new SingleResponse<SequenceDTO>();

    var validationResult =
      await _servicesValidationProvider.GetValidator(ServiceValidationKeyNames.Designer)
        .ValidateAsync(dto as object);

    if (!validationResult.IsSuccess)
    {
      return new SingleResponse<SequenceDTO>
      {
        OperationResult = OperationResult.Error,
        Errors = validationResult.Errors
      };
    }

    #endregion

    var current = await _unitOfWork.SequenceRepository.GetByGuidAsync(dto.Guid);

    current.Name = dto.Name;
    // The filial is always reloaded by guid, even when it has not changed.
    current.Filial = await _unitOfWork.FilialRepository.GetByGuidAsync(dto.Filial.Guid);
    current.SequenceType = dto.SequenceType;
    current.Internal = dto.Internal;
    current.Description = dto.Description;
    current.UserHasChanged = _securityService.CurrentUserDto.Login;
    current.DateOfChange = DateTime.Now;

    await _unitOfWork.SequenceRepository.UpdateAsync(current);

    var response = _sequenceMapper.Map<SequenceDTO>(current);

    response.NumModules = current.Modules.Count;
    response.NumTasks = current.Tasks.Count;
    response.NumTestItems = current.TestItems.Count;
    response.NumOptions = current.Options.Count;

    return new SingleResponse<SequenceDTO>
    {
      Value = response
    };
  }

  #endregion

  #region Удаление

  /// <summary>
  /// Needs the deleteItem right on the Sequence page. Any guid, including an empty one, is passed
  /// straight to RemoveByGuidAsync.
  /// </summary>
  public async Task<Response> DeleteAsync(Guid id)
  {
    #region Валидация

    var response = new Response();
    var access = await _securityService.HasAccess(nameof(Sequence), "deleteItem");

    if (!access)
    {
      return new Response
      {
        OperationResult = OperationResult.Error,
        Errors = new List<ErrorDTO>()
        {
          new ErrorDTO()
          {
            ErrorCode = ErrorCodeDictionary.AccessDenied,
            ErrorMessage = "Access denied to current user"
          }
        }
      };
    }

    #endregion

    await _unitOfWork.SequenceRepository.RemoveByGuidAsync(id);

    return response;
  }

  #endregion

  #region Получение последовательности заданий по guid теста

  /// <summary>
  /// Sorts the tasks of one sequence and maps each one with its module, option and test-item
  /// counts. An empty guid leaves Value null.
  /// </summary>
  public async Task<ListResponse<SequenceTaskDTO>> GetSequenceTasks(Guid sequenceGuid,
    SortingOptionsBaseDTO<SequenceTaskSortEnum>? sorting)
  {
    var response = new ListResponse<SequenceTaskDTO>();

    if (sequenceGuid == Guid.Empty)
      return response;

    response.Value = new();

    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(sequenceGuid);

    // AsQueryable over the loaded Tasks collection lets the same OrderBy expressions as GetAsync
    // run in memory. Without sorting, the tasks keep the collection's order.
    var model = sequenceInfo.Tasks.AsQueryable();

    if (sorting is not null)
    {
      // The NumTestItem column orders by Options.Count and NumScale orders by TestItems.Count.
      // These are the same pairings used below to fill NumOptions and NumScales. A null or unknown
      // column orders by Num descending.
      model = sorting.SortColumn?.ToLower() switch
      {
        SequenceTaskConstants.Number => sorting.IsAscending
          ? model.OrderBy(m => m.Num)
          : model.OrderByDescending(m => m.Num),

        SequenceTaskConstants.Name => sorting.IsAscending
          ? model.OrderBy(m => m.Name)
          : model.OrderByDescending(m => m.Name),

        SequenceTaskConstants.Filial => sorting.IsAscending
          ? model.OrderBy(m => m.Filial.Name)
          : model.OrderByDescending(m => m.Filial.Name),

        SequenceTaskConstants.Internal => sorting.IsAscending
          ? model.OrderBy(m => m.Internal)
          : model.OrderByDescending(m => m.Internal),

        SequenceTaskConstants.NumModules => sorting.IsAscending
          ? model.OrderBy(m => m.Modules.Count)
          : model.OrderByDescending(m => m.Modules.Count),

        SequenceTaskConstants.NumTestItem => sorting.IsAscending
          ? model.OrderBy(m => m.Options.Count)
          : model.OrderByDescending(m => m.Options.Count),

        SequenceTaskConstants.NumScale => sorting.IsAscending
          ? model.OrderBy(m => m.TestItems.Count)
          : model.OrderByDescending(m => m.TestItems.Count),

        SequenceTaskConstants.DateTimeChange => sorting.IsAscending
          ? model.OrderBy(m => m.DateOfChange)
          : model.OrderByDescending(m => m.DateOfChange),

        SequenceTaskConstants.User => sorting.IsAscending
          ? model.OrderBy(m => m.UserHasChanged)
          : model.OrderByDescending(m => m.UserHasChanged),

        _ => model.OrderByDescending(m => m.Num)
      };
    }

    // The ordering runs here, when the query is enumerated.
    foreach (var sequenceTask in model)
    {
      var sequenceTaskDTO = _sequenceTaskMapper.Map<SequenceTaskDTO>(sequenceTask);
      sequenceTaskDTO.NumModules = sequenceTask.Modules.Count;
      sequenceTaskDTO.NumOptions = sequenceTask.Options.Count;
      sequenceTaskDTO.NumScales = sequenceTask.TestItems.Count;

      response.Value.Add(sequenceTaskDTO);
    }

    return response;
  }

  #endregion

  #region Получение задания по guid задания

  /// <summary>
  /// Returns the task inside a one-element list. Only the mapper fills it; the module, option and
  /// scale counts set in GetSequenceTasks are not computed here.
  /// </summary>
  public async Task<ListResponse<SequenceTaskDTO>> GetSequenceTasksSingle(Guid taskGuid)
  {
    var response = new ListResponse<SequenceTaskDTO>();

    if (taskGuid == Guid.Empty)
      return response;

    response.Value = new();
    var taskInfo = await _unitOfWork.SequenceTaskRepository.GetByGuidAsync(taskGuid);

    response.Value.Add(_sequenceTaskMapper.Map<SequenceTaskDTO>(taskInfo));

    return response;
  }

  #endregion

  #region Обновление и добавление заданий

  /// <summary>
  /// Brings the sequence's tasks in line with messageTasks. Stored tasks missing from the list are
  /// deleted, entries without a guid are created, and entries with a guid are updated. Each created
  /// or updated task is returned in the same order as the input.
  /// </summary>
  public async Task<ListResponse<SequenceTaskDTO>> CreateOrUpdateSequenceTasksAsync(Guid guid,
    List<SequenceTaskDTO> messageTasks)
  {
    var response = new ListResponse<SequenceTaskDTO>();
    var taskInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(guid);

    // Runs before any entity is built, so both the create branch and the update branch copy the
    // values after this service has adjusted MaxTries.
    await _timeSettingsService.SetSequenceTaskMaxTriesToNotNull(messageTasks);

    // Example: stored tasks A, B, C and an incoming list of B (with guid) plus one entry without a
    // guid. A and C are removed, B is updated, and the new entry is created. An entry with a null
    // Guid never matches a stored Uid.
    var listToDeleteId = taskInfo
      .Tasks
      .Where(sequenceTask =>
        !messageTasks.Any(el =>
          el.Guid == sequenceTask.Uid
        )).Select(sequenceTask => sequenceTask.Uid).ToList();

    await _unitOfWork.SequenceTaskRepository.RemoveByGuid(taskInfo, listToDeleteId);

    foreach (var messageTask in messageTasks)
    {
      // A null or empty Guid marks a new task, which gets a fresh Uid and the current user's
      // stamp.
      if (messageTask.Guid == null || messageTask.Guid == Guid.Empty)
      {
        var entity = new SequenceTask
        {
          Internal = messageTask.Internal,
          IsPublic = messageTask.IsPublic,
          Sign = messageTask.Sign,
          Num = messageTask.Num,
          Name = messageTask.Name,
          Uid = Guid.NewGuid(),
          Filial = await _unitOfWork.FilialRepository.GetByGuidAsync(messageTask.Filial.Guid),

          JumpToNextTaskByCorrectAnswerCount = messageTask.JumpToNextTaskByCorrectAnswerCount,
          TaskTransitionOperatorId = messageTask.TaskTransitionOperatorId,
          TaskTransitionByCorrectAnswerCount = messageTask.TaskTransitionByCorrectAnswerCount,
          TaskTransitionByLinkTypeId = messageTask.TaskTransitionByLinkTypeId,
          MaxTries = messageTask.MaxTries,
          TryDuration = messageTask.TryDuration,
          TaskDuration = messageTask.TaskDuration,
          IsChainComplete = messageTask.IsChainComplete,

          AttemtionDuration = messageTask.AttemtionDuration,
          MaxAttemptionCount = messageTask.MaxAttemptionCount,
          Description = messageTask.Description,

          ExecTarget = messageTask.ExecTarget,
          ExecTargetTypeId = messageTask.ExecTargetType?.Value,
          ExecAttempts = messageTask.ExecAttempts,
          ExecAttemptDuration = messageTask.ExecAttemptDuration,
          ExecAttemptsTotalDuration = messageTask.ExecAttemptsTotalDuration,
          ExecTotalDuration = messageTask.ExecTotalDuration,

          UserHasChanged = _securityService.CurrentUserDto.Login,
          DateOfChange = DateTime.Now
        };

        // The link to the already-loaded sequence is set after construction and before the task is
        // added.
        entity.Sequence = taskInfo;
        await _unitOfWork.SequenceTaskRepository.AddAsync(entity);
        response.Value.Add(_sequenceTaskMapper.Map<SequenceTaskDTO>(entity));
        // Skips the update path for a task that was just created.
        continue;
      }

      var current = await _unitOfWork.SequenceTaskRepository.GetByGuidAsync((Guid)messageTask.Guid);

      current.Sign = messageTask.Sign;
      current.Num = messageTask.Num;

      current.IsPublic = messageTask.IsPublic;
      current.Internal = messageTask.Internal;
      current.TaskTransitionOperatorId = messageTask.TaskTransitionOperatorId;
      current.TaskTransitionByCorrectAnswerCount = messageTask.TaskTransitionByCorrectAnswerCount;
      current.TaskTransitionByLinkTypeId = messageTask.TaskTransitionByLinkTypeId;
      current.MaxTries = messageTask.MaxTries;
      current.TryDuration = messageTask.TryDuration;
      current.TaskDuration = messageTask.TaskDuration;
      current.IsChainComplete = messageTask.IsChainComplete;
      current.JumpToNextTaskByCorrectAnswerCount = messageTask.JumpToNextTaskByCorrectAnswerCount;

      current.AttemtionDuration = messageTask.AttemtionDuration;
      current.MaxAttemptionCount = messageTask.MaxAttemptionCount;
      current.Description = messageTask.Description;

      current.ExecTarget = messageTask.ExecTarget;
      // ExecTargetTypeId becomes null when no ExecTargetType was sent, in this branch and in the
      // create branch.
      current.ExecTargetTypeId = messageTask.ExecTargetType?.Value;
      current.ExecAttempts = messageTask.ExecAttempts;
      current.ExecAttemptDuration = messageTask.ExecAttemptDuration;
      current.ExecTotalDuration = messageTask.ExecTotalDuration;
      current.ExecAttemptsTotalDuration = messageTask.ExecAttemptsTotalDuration;

      current.UserHasChanged = _securityService.CurrentUserDto.Login;
      current.DateOfChange = DateTime.Now;

      // The filial is reloaded only when the incoming Number differs from the stored one. A
      // matching Number keeps the current filial object.
      if (current.Filial.Number != messageTask.Filial.Number)
        current.Filial = await _unitOfWork.FilialRepository.GetByGuidAsync(messageTask.Filial.Guid);

      if (current.Name != messageTask.Name)
        current.Name = messageTask.Name;

      await _unitOfWork.SequenceTaskRepository.UpdateAsync(current);
      response.Value.Add(_sequenceTaskMapper.Map<SequenceTaskDTO>(current));
    }

    return response;
  }

  #endregion

  #region Удаление задания

  /// <summary>
  /// Same permission gate as DeleteAsync, the deleteItem right on the Sequence page, but it removes
  /// a single task by guid.
  /// </summary>
  public async Task<Response> DeleteSequenceTaskAsync(Guid id)
  {
    #region Валидация

    var response = new Response();
    var access = await _securityService.HasAccess(nameof(Sequence), "deleteItem");

    if (!access)
    {
      return new Response
      {
        OperationResult = OperationResult.Error,
        Errors = new List<ErrorDTO>()
        {
          new ErrorDTO()
          {
            ErrorCode = ErrorCodeDictionary.AccessDenied,
            ErrorMessage = "Access denied to current user"
          }
        }
      };
    }

    #endregion

    await _unitOfWork.SequenceTaskRepository.RemoveByGuidAsync(id);

    return response;
  }

  #endregion

  #region Проверка задания

  /// <summary>
  /// Only checks the dto; nothing is written. A null dto returns a plain success.
  /// </summary>
  public async Task<Response> CheckSequenceTaskAsync(SequenceTaskDTO? dto)
  {
    var response = new Response();
    if (dto is null)
      return response;

    // The warning appears only when the operator is the correct-answer-count one and the required
    // count is exactly 0. Any other operator, or any other count, passes.
    if (dto.TaskTransitionOperatorId == (int)SequenceTaskTransitionOperator.ByCorrectAnsverCount &&
        dto.TaskTransitionByCorrectAnswerCount == 0)
    {
      // Warn, not Error, so the response still carries the message while marking the result as a
      // warning rather than a failure.
      response.OperationResult = OperationResult.Warn;

      response.Errors.Add(new ErrorDTO
      {
        ErrorCode = ErrorCodeDictionary.CheckTaskFailed,
        ErrorMessage =
          "Чтобы выполнить данное задание, правильно введите количество правильных вопросов для перехода."
      });
    }

    return response;
  }

  #endregion

  #region Получение списка последовательности новостей

  /// <summary>
  /// Maps each NewsAccess link of the sequence. An empty id leaves Value null.
  /// </summary>
  public async Task<ListResponse<SequenceNewsDTO>> GetSequenceNewsAsync(Guid id)
  {
    var response = new ListResponse<SequenceNewsDTO>();

    if (id == Guid.Empty)
      return response;

    response.Value = new();
    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);

    foreach (var sequenceNews in sequenceInfo.NewsAccess)
      response.Value.Add(_sequenceNewsMapper.Map<SequenceNewsDTO>(sequenceNews));

    return response;
  }

  #endregion

  #region Получение списка новостей, не сопоставленный с последовательностью

  /// <summary>
  /// Lists news that is not flagged as deleted, is not already linked to this sequence, and belongs
  /// to the sequence's filial or to one reachable through its InnerFilialAccess.
  /// </summary>
  public async Task<ListResponse<NewsDTO>> GetNotSequenceNewsAsync(Guid id)
  {
    var response = new ListResponse<NewsDTO>();

    if (id == Guid.Empty)
      return response;

    response.Value = new();

    var notNewsAccess =
      (await _unitOfWork.NewsRepository.GetAllAsync())
      .Where(item => item.DeletionSign == false);

    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);
    var sequenceNewsGuids =
      sequenceInfo.NewsAccess.Select(sequenceNews => sequenceNews.News.Uid);

    // sequenceNewsGuids is deferred, so it is evaluated against NewsAccess when this filter runs.
    notNewsAccess = notNewsAccess.Where(news => !sequenceNewsGuids.Contains(news.Uid));

    // The filial is loaded again by Uid to read its InnerFilialAccess links, and then the filial
    // itself is appended to them.
    var filialInfo = await _unitOfWork.FilialRepository.GetByGuidAsync(sequenceInfo.Filial.Uid);
    var filialsNotInterted = filialInfo.InnerFilialAccess.Select(link => link.FilialAccess)
      .Append(filialInfo).ToList();
    var filialNumbers = filialsNotInterted.Select(filial => filial.Number).ToList();

    notNewsAccess = notNewsAccess.Where(news => filialNumbers.Contains(news.FilialNum));

    foreach (var news in notNewsAccess)
      response.Value.Add(_newsMapper.Map<NewsDTO>(news));

    return response;
  }

  #endregion

  #region Обновление и добавление новостей к последовательности

  /// <summary>
  /// Replaces all news links of the sequence with the given list. A null list therefore just clears
  /// every link. Each news item is loaded by guid and linked with a sort key.
  /// </summary>
  public async Task<ListResponse<SequenceNewsDTO>> CreateOrUpdateSequenceNewsAsync(Guid guid,
    List<NewsDTO>? messageNews)
  {
    var response = new ListResponse<SequenceNewsDTO>();
    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(guid);

    // The removal comes before the loop, so links that are not in the new list do not survive.
    await _unitOfWork.SequenceNewsRepository.RemoveAll(guid);

    if (messageNews is not null)
    {
      foreach (var messageNew in messageNews)
      {
        var newsInfo = await _unitOfWork.NewsRepository.GetByGuidAsync(messageNew.Guid);

        // A null or zero SortKey is given the next free key: the highest key the repository
        // returns for this sequence, plus one. If it returns keys 3 and 5, Max over {3, 5, 0} is 5
        // and the key is 6. With no rows, Max over {0} gives 0 and the key is 1. Append(0) keeps
        // Max from running on an empty sequence, and ?? 0 covers a null result.
        var index = messageNew.SortKey is null || messageNew.SortKey == 0
          ? (_unitOfWork.SequenceNewsRepository.GetAll(guid).Select(n => n.SortKey).Append(0).Max() ?? 0) + 1
          : messageNew.SortKey.Value;

        var entity = new SequenceNews
        {
          Sequence = sequenceInfo,
          News = newsInfo,
          SortKey = index
        };

        await _unitOfWork.SequenceNewsRepository.AddAsync(entity);
        response.Value.Add(_sequenceNewsMapper.Map<SequenceNewsDTO>(entity));
      }
    }

    return response;
  }

  #endregion

  #region Получение списка последовательности справочников

  /// <summary>
  /// Same shape as GetSequenceNewsAsync, but for the sequence's DictionaryAccess links.
  /// </summary>
  public async Task<ListResponse<SequenceDictionaryDTO>> GetSequenceDictionaryAsync(Guid id)
  {
    var response = new ListResponse<SequenceDictionaryDTO>();

    if (id == Guid.Empty)
      return response;

    response.Value = new();
    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);

    foreach (var dictionary in sequenceInfo.DictionaryAccess)
      response.Value.Add(_sequenceDictionaryMapper.Map<SequenceDictionaryDTO>(dictionary));

    return response;
  }

  #endregion

  #region Получение списка справочников, не сопоставленных с последовательностью

  /// <summary>
  /// Same filtering as GetNotSequenceNewsAsync, applied to dictionaries: not flagged as deleted,
  /// not yet linked, and within the filial number list.
  /// </summary>
  public async Task<ListResponse<DictionaryManagerDTO>> GetNotSequenceDictionaryAsync(Guid id)
  {
    var response = new ListResponse<DictionaryManagerDTO>();

    if (id == Guid.Empty)
      return response;

    response.Value = new();

    var notDictionaryAccess =
      (await _unitOfWork.DictionaryManagerRepository.GetAllAsync())
      .Where(item => item.DeletionSign == false);

    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(id);
    var sequenceDictionaryGuids =
      sequenceInfo.DictionaryAccess.Select(sequenceDictionary => sequenceDictionary.Dictionary.Uid);

    notDictionaryAccess = notDictionaryAccess.Where(dicionary => !sequenceDictionaryGuids.Contains(dicionary.Uid));

    var filialInfo = await _unitOfWork.FilialRepository.GetByGuidAsync(sequenceInfo.Filial.Uid);
    var filialsNotInterted = filialInfo.InnerFilialAccess.Select(link => link.FilialAccess)
      .Append(filialInfo).ToList();

    var filialNumbers = filialsNotInterted.Select(filial => filial.Number).ToList();
    notDictionaryAccess = notDictionaryAccess.Where(dictionary => filialNumbers.Contains(dictionary.FilialNum));

    foreach (var dictionary in notDictionaryAccess)
      response.Value.Add(_dictionaryManagerMapper.Map<DictionaryManagerDTO>(dictionary));

    return response;
  }

  #endregion

  #region Обновление и добавление справочников к последовательности

  /// <summary>
  /// Replaces all dictionary links, like the news version, but without a null check on the list and
  /// without sort keys.
  /// </summary>
  public async Task<ListResponse<SequenceDictionaryDTO>> CreateOrUpdateSequenceDictionaryAsync(Guid guid,
    List<DictionaryManagerDTO> messageDictionaryManager)
  {
    var response = new ListResponse<SequenceDictionaryDTO>();
    var sequenceInfo = await _unitOfWork.SequenceRepository.GetByGuidAsync(guid);

    await _unitOfWork.SequenceDictionaryRepository.RemoveAll(guid);

    foreach (var messageDictionary in messageDictionaryManager)
    {
      var dictionaryInfo = await _unitOfWork.DictionaryManagerRepository.GetByGuidAsync(messageDictionary.Guid);

      var entity = new SequenceDictionary
      {
        Sequence = sequenceInfo,
        Dictionary = dictionaryInfo
      };

      await _unitOfWork.SequenceDictionaryRepository.AddAsync(entity);
      response.Value.Add(_sequenceDictionaryMapper.Map<SequenceDictionaryDTO>(entity));
    }

    return response;
  }

  #endregion

  #region Поиск УК по переданному guid теста

  /// <summary>
  /// The repository does the search by sequence Uid, Num and Name. Each result is then given its
  /// module's option count, slide count, filial number and name, plus its task's guid and name.
  /// </summary>
  public async Task<ListResponse<SequenceModuleDTO>> FindAllSequenceModuleBySequenceUidAsync(SearchByTestDTO dto)
  {
    var response = new ListResponse<SequenceModuleDTO>();

    if (dto.Uid == Guid.Empty)
      return response;

    response.Value = new();
    var sequenceInfo =
      await _unitOfWork.SequenceModulesRepository.GetAllSequenceModuleBySequenceUid(dto.Uid, dto.Num, dto.Name);

    foreach (var sequenceModule in sequenceInfo)
    {
      var sequenceModuleDTO = _sequenceModuleMapper.Map<SequenceModuleDTO>(sequenceModule);
      sequenceModuleDTO.NumOptions = sequenceModule.Module.Options.Count;
      sequenceModuleDTO.NumSlides = sequenceModule.Module.Slides.Count;
      sequenceModuleDTO.SequenceTaskGuid = sequenceModule.SequenceTask.Uid;
      sequenceModuleDTO.SequenceTaskName = sequenceModule.SequenceTask.Name;
      sequenceModuleDTO.FilialNumberModule = sequenceModule.Module.FilialNum;
      sequenceModuleDTO.ModuleName = sequenceModule.Module.Name;

      response.Value.Add(sequenceModuleDTO);
    }

    return response;
  }

  #endregion

  #region Фильтрация по переданному guid теста для таблицы статистика

  /// <summary>
  /// Selects statistic rows for one sequence and keeps those whose StudentName contains
  /// StudentFilter, ignoring case. It then sorts and pages them and reports two counts: all rows
  /// for the sequence and the rows that match the filter.
  /// </summary>
  public async Task<ListResponse<StatisticSequenceDTO>> FiltratedSequenceStatisticAsync(StatisticSequenceFilterDTO dto)
  {
    var response = new ListResponse<StatisticSequenceDTO>();

    if (dto.Uid == Guid.Empty)
      return response;

    response.Value = new();
    var sequenceInfo = (await _unitOfWork.StatisticSequenceRepository.GetAllAsync())
      .Where(s => s.SequenceUid == dto.Uid);

    // The filtered count uses the same predicate as the query below but runs separately, so it
    // reflects all matches, not just one page.
    var countFiltreted =
      sequenceInfo.Count(s => (s.StudentName.ToLower().Contains(dto.StudentFilter.ToLower())));

    var statisticSequencesWithScore =
      sequenceInfo.Where(p => (p.StudentName.ToLower().Contains(dto.StudentFilter.ToLower())));

    // A null or unknown column orders by BeginExecutionDate descending. TestTime and ExecutionTime
    // both order by ExectuionTime.
    if (dto?.SortOptions is not null)
      statisticSequencesWithScore = dto.SortOptions.SortColumn?.ToLower() switch
      {
        SequenceConstants.Login => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.StudentLogin)
          : statisticSequencesWithScore.OrderByDescending(m => m.StudentLogin),

        SequenceConstants.FIO => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.StudentName)
          : statisticSequencesWithScore.OrderByDescending(m => m.StudentName),

        SequenceConstants.Group => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.GroupNotStudent)
          : statisticSequencesWithScore.OrderByDescending(m => m.GroupNotStudent),

        SequenceConstants.DepartmentCode => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.DepartmentCode)
          : statisticSequencesWithScore.OrderByDescending(m => m.DepartmentCode),

        SequenceConstants.StartExecution => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.BeginExecutionDate)
          : statisticSequencesWithScore.OrderByDescending(m => m.BeginExecutionDate),

        SequenceConstants.EndExecution => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.EndExecutionDate)
          : statisticSequencesWithScore.OrderByDescending(m => m.EndExecutionDate),

        SequenceConstants.ExecutionTime => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.ExectuionTime)
          : statisticSequencesWithScore.OrderByDescending(m => m.ExectuionTime),

        SequenceConstants.ValidationResult => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.ValidationResult)
          : statisticSequencesWithScore.OrderByDescending(m => m.ValidationResult),

        SequenceConstants.NumRealyAnswers => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.RealyAnswers)
          : statisticSequencesWithScore.OrderByDescending(m => m.RealyAnswers),

        SequenceConstants.TestTime => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.ExectuionTime)
          : statisticSequencesWithScore.OrderByDescending(m => m.ExectuionTime),

        SequenceConstants.BallTasks => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.BallTasks)
          : statisticSequencesWithScore.OrderByDescending(m => m.BallTasks),

        SequenceConstants.BallTest => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.BallTest)
          : statisticSequencesWithScore.OrderByDescending(m => m.BallTest),

        SequenceConstants.BallTestItem => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.BallTestItem)
          : statisticSequencesWithScore.OrderByDescending(m => m.BallTestItem),

        SequenceConstants.OrgName => dto.SortOptions.IsAscending
          ? statisticSequencesWithScore.OrderBy(m => m.OrgName)
          : statisticSequencesWithScore.OrderByDescending(m => m.OrgName),

        _ => statisticSequencesWithScore.OrderByDescending(m => m.BeginExecutionDate)
      };

    var response2 = _statisticSequencesListResponseMapper.CreateResponse(statisticSequencesWithScore, dto.PagingParams);
    // Both counts are set after the mapper has built the page. Example: 50 rows for the sequence,
    // 12 matching the filter and a page size of 10 give 10 items, TotalCount 50 and CountFiltered
    // 12.
    response2.TotalCount = sequenceInfo.Count();
    response2.CountFiltered = countFiltreted;

    return response2;
  }

  #endregion

  #region Удаление статистики последовательности

  /// <summary>
  /// Clears the cache first. If that fails, its response is returned and no statistics are removed.
  /// </summary>
  public async Task<Response> DeleteSequenceStatisticAsync(Guid uid)
  {
    var response = new Response();

    // The cache result replaces the empty Response created above and is returned as-is if the
    // removal succeeds.
    response = await _caсheService.CleanUpCacheAsync();

    if (!response.IsSuccess)
      return response;

    try
    {
      await _unitOfWork.SequenceRepository.RemoveResultSequence(uid);
    }
    catch (Exception e)
    {
      // Any exception from the removal becomes an Error response that carries the exception
      // message.
      return new Response
      {
        Errors = new List<ErrorDTO>()
        {
          new ErrorDTO()
          {
            ErrorMessage = e.Message,
            ErrorCode = ErrorCodeDictionary.RemoveStatisticSequenceError
          }
        },
        OperationResult = OperationResult.Error
      };
    }

    return response;
  }

  #endregion

  #region Получение статистики по учащемуся

  /// <summary>
  /// Finds the student with this Uid, joins that student's statistic rows by login, and projects
  /// the fields into an anonymous object that the mapper turns into StatisticSequenceDTO. A null
  /// userId leaves Value null.
  /// </summary>
  public async Task<ListResponse<StatisticSequenceDTO>> GetStatisticSequenceByUserIdAsync(Guid? userId)
  {
    var response = new ListResponse<StatisticSequenceDTO>();

    if (userId is null)
      return response;

    response.Value = new();

    var model = (await _unitOfWork.StudentRepository.GetAllAsync())
      .Where(student => student.Uid == userId)
      .SelectMany(
        student => _unitOfWork.StatisticSequenceRepository.GetAll()
          .Where(statisticSequence => statisticSequence.StudentLogin == student.Login),
        (student, statisticSequence) => new
        {
          student.Uid,
          statisticSequence.StudentLogin,
          statisticSequence.StudentName,
          statisticSequence.GroupNotStudent,
          statisticSequence.DepartmentCode,
          statisticSequence.BeginExecutionDate,
          statisticSequence.EndExecutionDate,
          statisticSequence.ExectuionTime,
          statisticSequence.ValidationResult,
          statisticSequence.OrgName,
          statisticSequence.HasPenaltyTasks,
          statisticSequence.HasBestResult,
          statisticSequence.BallTasks,
          statisticSequence.BallTest,
          statisticSequence.BallTestItem,
          statisticSequence.SequenceUid
        })
      .Where(statisticSequencesWithScore => statisticSequencesWithScore.Uid == userId);

    foreach (var statisticSequence in model)
    {
      var statisticSequenceDTO = _statisticSequenceMapper.Map<StatisticSequenceDTO>(statisticSequence);
      response.Value.Add(statisticSequenceDTO);
    }

    return response;
  }

  #endregion

  #region Получение статистики по УК

  /// <summary>
  /// The repository filters and sorts by Uid, Name and Login. SequenceGuid is filled in from the
  /// result's sequence, because the mapping here does not set it.
  /// </summary>
  public async Task<ListResponse<StatisticSequenceModuleDTO>>
    GetStatisticSequenceModuleFilterByUserIdAndSequenceGuidAsync(
      SearchByTestStatisticDTO dto)
  {
    var response = new ListResponse<StatisticSequenceModuleDTO>();

    if (dto.Uid is null)
      return response;

    response.Value = new();

    var result = await _unitOfWork.StatisticSequenceModuleRepository.GetAllSorting(dto.Uid, dto.Name, dto.Login);

    foreach (var item in result)
    {
      // Every mapper field is created from the same configuration provider, so _sequenceMapper can
      // map this type too.
      var statisticSequenceModule =
        _sequenceMapper.Map<StatisticSequenceModuleDTO>(item);
      statisticSequenceModule.SequenceGuid = item.ResultSequence.Sequence.Uid;
      response.Value.Add(statisticSequenceModule);
    }

    return response;
  }

  #endregion

  #region Фильтрация по переданному guid теста для таблицы статистика

  /// <summary>
  /// The module-level counterpart of FiltratedSequenceStatisticAsync. It reads results through
  /// ResultSequence and matches StudentFilter against the student's ShortName, ignoring case.
  /// TotalCount is the number of results for the sequence, and CountFiltered is the number of
  /// matches.
  /// </summary>
  public async Task<ListResponse<StatisticSequenceModuleDTO>> FiltratedSequenceModuleStatisticAsync(
    StatisticSequenceFilterDTO statisticSequenceFilterDTO)
  {
    var response = new ListResponse<StatisticSequenceModuleDTO>();

    if (statisticSequenceFilterDTO.Uid == Guid.Empty)
      return response;

    response.Value = new();

    var result = await _unitOfWork.StatisticSequenceModuleRepository.GetAll(
      stat => stat.ResultSequence.Sequence.Uid == statisticSequenceFilterDTO.Uid);

    var countFiltreted =
      result.Count(s => s.ResultSequence.Student.ShortName!.ToLower()
        .Contains(statisticSequenceFilterDTO.StudentFilter!.ToLower()));

    var model = result.Where(s => s.ResultSequence.Student.ShortName!.ToLower()
      .Contains(statisticSequenceFilterDTO.StudentFilter!.ToLower()));

    // The best-result columns order by fields of StaticSequenceModuleBestResults. A null or
    // unknown column orders by BeginExecutionDate descending.
    if (statisticSequenceFilterDTO?.SortOptions is not null)
      model = statisticSequenceFilterDTO.SortOptions.SortColumn?.ToLower() switch
      {
        SequenceConstants.Login => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.Student.Login)
          : model.OrderByDescending(m => m.ResultSequence.Student.Login),

        SequenceConstants.FIO => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.Student.ShortName)
          : model.OrderByDescending(m => m.ResultSequence.Student.ShortName),

        SequenceConstants.Group => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.Student.Group)
          : model.OrderByDescending(m => m.ResultSequence.Student.Group),

        SequenceConstants.DepartmentCode => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.Student.Department!.Code)
          : model.OrderByDescending(m => m.ResultSequence.Student.Department!.Code),

        SequenceConstants.StartExecution => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.StartExecutionDate)
          : model.OrderByDescending(m => m.ResultSequence.StartExecutionDate),

        SequenceConstants.EndExecution => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.EndExecutionDateModule)
          : model.OrderByDescending(m => m.EndExecutionDateModule),

        SequenceConstants.ExecutionTime => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ExectuionTimeModule)
          : model.OrderByDescending(m => m.ExectuionTimeModule),

        SequenceConstants.ValidationResult => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ValidationResult)
          : model.OrderByDescending(m => m.ValidationResult),

        SequenceConstants.NumRealyAnswers => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.RealyAnswers)
          : model.OrderByDescending(m => m.RealyAnswers),

        SequenceConstants.TestTime => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.StaticSequenceModuleBestResults!.ExectuionTimeModule)
          : model.OrderByDescending(m => m.StaticSequenceModuleBestResults!.ExectuionTimeModule),

        SequenceConstants.BallTasks => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.StaticSequenceModuleBestResults!.BallTasks)
          : model.OrderByDescending(m => m.StaticSequenceModuleBestResults!.BallTasks),

        SequenceConstants.BallTest => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.StaticSequenceModuleBestResults!.BallTest)
          : model.OrderByDescending(m => m.StaticSequenceModuleBestResults!.BallTest),

        SequenceConstants.BallTestItem => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.StaticSequenceModuleBestResults!.BallTestItem)
          : model.OrderByDescending(m => m.StaticSequenceModuleBestResults!.BallTestItem),

        SequenceConstants.OrgName => statisticSequenceFilterDTO.SortOptions.IsAscending
          ? model.OrderBy(m => m.ResultSequence.Student.OrgName)
          : model.OrderByDescending(m => m.ResultSequence.Student.OrgName),

        _ => model.OrderByDescending(m => m.BeginExecutionDate)
      };

    var listResponse = _statisticSequenceModulesListResponseMapper.CreateResponse(model,
      statisticSequenceFilterDTO.PagingParams);

    listResponse.TotalCount = result.Count;
    listResponse.CountFiltered = countFiltreted;

    return listResponse;
  }

  #endregion

  #region Сохранение баллов

  /// <summary>
  /// Saves scores through one of two repository paths, chosen by SequenceType. It then returns the
  /// refreshed module statistics for the result sequence and starts a synchronization. A null dto
  /// returns an empty, successful list.
  /// </summary>
  public async Task<ListResponse<StatisticSequenceModuleDTO>> SaveSequenceScoreAsync(
    StatisticSequenceModuleScoreDTO dto)
  {
    var response = new ListResponse<StatisticSequenceModuleDTO>();
    response.Value = new();

    if (dto is null)
      return response;

    try
    {
      // A SequenceType whose value is 10 goes to the ExamItem repository. Every other type,
      // including null, is saved through the statistic module repository.
      if (dto.SequenceType is not null && (int)dto.SequenceType == 10)
        await _unitOfWork.ExamItemRepository.YandexFormsUpdateScore(dto);
      else
        await _unitOfWork.StatisticSequenceModuleRepository.SaveScore(dto);
    }
    catch (Exception e)
    {
      // When saving fails, the response carries the exception message and the method returns
      // before anything is synchronized.
      response.OperationResult = OperationResult.Error;
      response.Errors.Add(new()
      {
        ErrorCode = ErrorCodeDictionary.SaveScoreError,
        ErrorMessage = e.Message
      });

      return response;
    }

    // The response is replaced by a fresh query for this result sequence, so the returned list
    // reflects the scores just saved.
    response = await GetStatisticSequenceModuleFilterByUserIdAndSequenceGuidAsync(
      new SearchByTestStatisticDTO { Uid = dto.ResultSequenceGuid });

    // A single test is synchronized only for type 10 when GuidModule is present. Every other case,
    // including type 10 without GuidModule, synchronizes by ResultSequenceGuid.
    if (dto.SequenceType is not null && (int)dto.SequenceType == 10 && dto.GuidModule is not null)
      await _testSynchronizingService.SyncSingleTest((Guid)dto.GuidModule);
    else
      await _testSynchronizingService.SyncTestForResults(dto.ResultSequenceGuid);

    return response;
  }

  #endregion

  #region Проверка и выполнение переходов

  /// <summary>
  /// Decides whether the user may move on to the current task. It rebuilds the statistics, checks
  /// each earlier task's transition rule, stops at the first warning, and otherwise closes
  /// duplicate module results. A null dto returns a plain success.
  /// </summary>
  public async Task<Response> UseTaskTransitionOperatorAsync(SequenceTaskTransitionOperatorDTO? dto)
  {
    if (dto is null)
      return new();

    var module = await _unitOfWork.StatisticSequenceModuleRepository.GetByGuidAsync(dto.Guid);
    var sequence = module.SequenceTask.Sequence;
    var sequenceTasks = sequence.Tasks;

    // Runs the calculator once for the module result's own sequence before this sequence's results
    // are read.
    await SynhronizeSequenceModule(module.Uid, sequenceTasks.Select(t => t.Uid).ToList());

    // Every module result of this sequence is loaded. The lookup for the first module of the
    // current task later searches this same set.
    var allModules =
      await _unitOfWork.StatisticSequenceModuleRepository.GetAll(m =>
        m.ResultSequence.Sequence.Uid == sequence.Uid
      );

    var whiteList = GetWhiteList(sequence.Uid, dto.UserLogin);

    // Keeps only results that are in the user's white list and belong to dto.UserLogin.
    var allResults = allModules.Where(m =>
      whiteList.Contains(m.ResultSequence.Sequence.Uid) &&
      m.ResultSequence.Student.Login == dto.UserLogin);

    // The calculator receives the task Uids in collection order, together with the filtered
    // results. Its Results drive both the transition checks and the duplicate closing.
    var statistic = _sequenceStatisticCalculatorService.DoWork(
      dto.UserLogin,
      sequence.Uid,
      sequenceTasks.Select(t => t.Uid).ToArray(),
      allResults);

    var groupedStatisticModules =
      statistic.Results.Values.ToList().GroupBy(m => m.TaskUid);

    var groupedSequenceTasks =
      sequenceTasks.ToList().GroupBy(t => t.Uid);

    // The inner join drops tasks that have no results, so those tasks are not checked. Single
    // works because each task group holds one task per Uid. Example: with CurentTask 3, only tasks
    // with Num 1 and 2 are checked.
    var groupedModuleTaskJoin =
      groupedSequenceTasks.Join(groupedStatisticModules,
        taskGroup =>
          taskGroup.Key,
        moduleGroup =>
          moduleGroup.Key,
        (taskGroup, moduleGroup) => new
        {
          Task = taskGroup.Single(),
          Modules = moduleGroup
        }).Where(join => join.Task.Num < dto.CurentTask).ToList();

    var response = CheckTaskTransitionOperator(groupedModuleTaskJoin
      .ToDictionary(k => k.Task, v => v.Modules)
    );

    // The first failing task's warning is returned, and no duplicates are closed.
    if (!response.IsSuccess)
      return response;

    // Finds the result with dto.Guid whose ResultSequence was created earliest among this user's
    // results for the sequence. First throws if no such result exists.
    var firstModuleOfCurrentTask = allModules
      .First(
        m => m.Uid == dto.Guid &&
             m.ResultSequence.CreationDate == allModules.Where(
                     m =>
                       m.Uid == dto.Guid &&
                       m.ResultSequence.Student.Login == dto.UserLogin &&
                       m.ResultSequence.Sequence.Uid == sequence.Uid
                   )
                   .Min(m => m.ResultSequence.CreationDate)
      );

    await CloseDuplicateModules(sequence, dto, dto, statistic, firstModuleOfCurrentTask);

    return new Response();
  }

  #region private

  /// <summary>
  /// Groups the calculated results by ModuleUid. For each module with more than one result, every
  /// result after the first in group order has its cache cleared and is then closed by the
  /// repository. Example: results r1, r2 and r3 for one module mean r2 and r3 are closed.
  /// </summary>
  private async Task CloseDuplicateModules(
    Sequence sequence,
    SequenceTaskTransitionOperatorDTO dto,
    SequenceTaskTransitionOperatorDTO dtoCurrent,
    SequenceCalculatedStatisticDto statistic,
    StatisticSequenceModule firstModuleOfCurrentTask
  )
  {
    var userLogin = dto.UserLogin;

    foreach (var userModuleStatistic in statistic.Results.Values
               .GroupBy(r => r.ModuleUid)
               .Where(module => module.Count() > 1)
               .SelectMany(group => group.Skip(1).ToList()))
    {
      await _caсheService.CleanUpResultModuleAsync(userModuleStatistic.ResultModuleUid);
      await _unitOfWork.StatisticSequenceModuleRepository.CloseDuplicateModule(userLogin,
        sequence, userModuleStatistic);
    }
  }

  /// <summary>
  /// Checks tasks in dictionary order and returns the first non-success response. An unknown
  /// operator id passes. If every task passes, a fresh success response is returned.
  /// </summary>
  private Response CheckTaskTransitionOperator(Dictionary<SequenceTask, IGrouping<Guid,
    SequenceTaskStatisticDto>> groupedModuleTaskJoin)
  {
    var resultResponse = new Response();

    foreach (var (key, value) in groupedModuleTaskJoin)
    {
      // Counts distinct modules with at least one successful result. For example, M1 succeeding
      // twice, M2 succeeding once and M3 failing gives 2.
      var hasCorrectModules = value.Where(s => s.IsSuccess).Select(s => s.ModuleUid).Distinct().Count();

      var response = key.TaskTransitionOperatorId switch
      {
        (int)SequenceTaskTransitionOperator.ByCorrectAnsverCount => CheckByCorrectAnswers(
          key.TaskTransitionByCorrectAnswerCount ?? 0,
          hasCorrectModules),

        (int)SequenceTaskTransitionOperator.ByTaskResult => CheckByValidationResult(key, value),
        (int)SequenceTaskTransitionOperator.ByLink => CheckByTransitionLink(key, value),
        _ => new Response()
      };

      if (!response.IsSuccess)
        return response;
    }

    return resultResponse;
  }

  /// <summary>
  /// Passes when the number of correct modules reaches the required count. With 3 required and 2
  /// correct, it returns a Warn with ErrorTaskTransitionByCorrectAnswers.
  /// </summary>
  private Response CheckByCorrectAnswers(int txtCount, int numCorrectModules)
  {
    var response = new Response();

    if (numCorrectModules >= txtCount) return new Response();

    response.OperationResult = OperationResult.Warn;
    response.Errors.Add(new()
    {
      ErrorCode = ErrorCodeDictionary.ErrorTaskTransitionByCorrectAnswers,
      ErrorMessage = "Перед переходом необходимо выполнить все предыдущие задания"
    });

    return response;
  }

  /// <summary>
  /// Passes only when at least one successful result has HasBreakApproach set. Otherwise it warns
  /// with the same code and message as the correct-answers check.
  /// </summary>
  private Response CheckByValidationResult(SequenceTask sequenceTask,
    IGrouping<Guid, SequenceTaskStatisticDto> modulesWithStatistic)
  {
    var response = new Response();
    var hasBreakingModules = modulesWithStatistic.Where(s => s.IsSuccess).Any(s => s.HasBreakApproach);

    if (hasBreakingModules)
      return response;

    response.OperationResult = OperationResult.Warn;
    response.Errors.Add(new()
    {
      ErrorCode = ErrorCodeDictionary.ErrorTaskTransitionByCorrectAnswers,
      ErrorMessage = $"Перед переходом необходимо выполнить все предыдущие задания"
    });

    return response;
  }

  /// <summary>
  /// Passes when any result for the task has IsMetByLink set. Otherwise it warns with
  /// ErrorTaskTransitionByLink.
  /// </summary>
  private Response CheckByTransitionLink(SequenceTask sequenceTask,
    IGrouping<Guid, SequenceTaskStatisticDto> modules)
  {
    var response = new Response();

    if (modules.Any(module => module.IsMetByLink))
      return response;

    response.OperationResult = OperationResult.Warn;
    response.Errors.Add(new()
    {
      ErrorCode = ErrorCodeDictionary.ErrorTaskTransitionByLink,
      ErrorMessage = $"Перед переходом необходимо выполнить все предыдущие задания"
    });

    return response;
  }

  #endregion

  #endregion

  #region private

  /// <summary>
  /// Получение белого списка из не заершенных тестов
  /// </summary>
  /// <param name="userLogin"></param>
  private HashSet<Guid> GetWhiteList(
    Guid sequenceUid,
    string userLogin)
  {
    // The relation storage is read from the cache. If it is missing, or has no entry for this
    // sequence, the white list holds only the sequence itself.
    var relationsStorage = _caсheService.GetCachedSequenceRelations();

    if (relationsStorage?.ContainsKey(sequenceUid) != true)
      return new HashSet<Guid> { sequenceUid };

    // Otherwise the list holds the host sequence Uids of relations whose ValidForStudents contains
    // userLogin, plus the sequence itself. Example: relations to hosts H1 and H2, with the user
    // listed only for H1, give {H1, sequenceUid}.
    var result = relationsStorage![sequenceUid]
      .Where(s => s.ValidForStudents.Contains(userLogin))
      .Select(e => e.HostSequenceUid).ToHashSet();

    result.Add(sequenceUid);

    return result;
  }

  /// <summary>
  /// Синхронизация модуля в ТК
  /// </summary>
  /// <param name="moduleResultUid"></param>
  /// <param name="sequenceTasks"></param>
  private async Task SynhronizeSequenceModule(
    Guid moduleResultUid,
    List<Guid> sequenceTasks)
  {
    // Loads the module result, reads its sequence and the student's login through ResultSequence,
    // and runs the calculator over all of that student's results in white-listed sequences. Its
    // return value is not kept.
    var module = await _unitOfWork.StatisticSequenceModuleRepository.GetByGuidAsync(moduleResultUid);
    var sequence = module.ResultSequence.Sequence;
    var login = module.ResultSequence.Student.Login;
    var whiteList = GetWhiteList(sequence.Uid, login);

    var allResults = await _unitOfWork.StatisticSequenceModuleRepository.GetAll(m =>
      whiteList.Contains(m.ResultSequence.Sequence.Uid) &&
      m.ResultSequence.Student.Login == login);

    _sequenceStatisticCalculatorService.DoWork(login, sequence.Uid, sequenceTasks.ToArray(), allResults);
  }

  #endregion

  #region Конструктор

  /// <summary>
  /// Stores the dependencies and builds one mapper per purpose from the injected mapper's
  /// configuration. The three optional services are resolved from _serviceProvider when they are
  /// not passed in.
  /// </summary>
  public DesignerService(IMapper mapper, IUnitOfWork factory, IAccessLevelService accessLevelService,
    IListResponseMapper<Sequence, SequenceShortDTO> sequenceShortListResponseMapper,
    IListResponseMapper<StatisticSequence, StatisticSequenceDTO> statisticSequencesListResponseMapper,
    IListResponseMapper<StatisticSequenceModule, StatisticSequenceModuleDTO>
      statisticSequenceModulesListResponseMapper,
    ISecurityService securityService, IServicesValidationProvider servicesValidationProvider,
    ITimeSettingsService timeSettingsService, ITestSynchronizingService? testSynchronizingService = null,
    ISequenceStatisticCalculatorService? sequenceStatisticCalculatorService = null,
    ICacheService? cachService = null)
  {
    _mapper = mapper;
    _unitOfWork = factory;
    _accessLevelService = accessLevelService;

    _servicesValidationProvider = servicesValidationProvider;
    _sequenceShortListResponseMapper = sequenceShortListResponseMapper;
    _statisticSequencesListResponseMapper = statisticSequencesListResponseMapper;
    _statisticSequenceModulesListResponseMapper = statisticSequenceModulesListResponseMapper;

    // Each CreateMapper call returns a new mapper that shares the same configuration, so all these
    // fields can map the same types.
    _sequenceMapper = _mapper.ConfigurationProvider.CreateMapper();
    _sequenceModuleMapper = _mapper.ConfigurationProvider.CreateMapper();
    _moduleMapper = _mapper.ConfigurationProvider.CreateMapper();
    _sequenceTaskMapper = _mapper.ConfigurationProvider.CreateMapper();

    _sequenceNewsMapper = _mapper.ConfigurationProvider.CreateMapper();
    _newsMapper = _mapper.ConfigurationProvider.CreateMapper();

    _dictionaryManagerMapper = _mapper.ConfigurationProvider.CreateMapper();
    _sequenceDictionaryMapper = _mapper.ConfigurationProvider.CreateMapper();

    _statisticSequencesMapper = _mapper.ConfigurationProvider.CreateMapper();
    _statisticSequenceModuleMapper = _mapper.ConfigurationProvider.CreateMapper();
    _statisticSequenceMapper = _mapper.ConfigurationProvider.CreateMapper();

    _securityService = securityService;

    // GetRequiredService throws if the service is not registered, so a missing fallback fails
    // during construction, not on first use.
    _testSynchronizingService =
      testSynchronizingService ?? _serviceProvider.GetRequiredService<ITestSynchronizingService>();

    _caсheService = cachService ?? _serviceProvider.GetRequiredService<ICacheService>();

    _timeSettingsService = timeSettingsService;

    _sequenceStatisticCalculatorService = sequenceStatisticCalculatorService ?? _serviceProvider
      .GetRequiredService<ISequenceStatisticCalculatorService>();
  }

  #endregion
}
