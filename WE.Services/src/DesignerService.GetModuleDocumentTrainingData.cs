/*
 * Loads the training data that links one document to one module. It maps that data to a
 * DocumentTrainingDto through the shared mapper and wraps it in a response. A missing record is
 * logged and rethrown, like any other failure.
 */
using AutoMapper;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Mapper;
using System;
using System.Threading.Tasks;

namespace WE.Services;

internal sealed partial class DesignerService
{
    /// <summary>Получить данные о документе, используемом в учебной задаче</summary>
    /// <param name="moduleId">Идентификатор учебного модуля </param>
    /// <param name="documentId">Идентификатор документа </param>
    public async Task<EntityResponseDto<DocumentTrainingDto>> GetModuleDocumentTrainingDataAsync(Guid moduleId, Guid documentId)
    {
        try
        {
            var qmModuleTraining = await _repositoryManager.ModuleDocumentRepository
                .GetModuleDocumentTrainingDataAsync(moduleId, documentId);
            // A missing link becomes an exception so the catch below logs it. Callers therefore
            // never receive a response with a null entity.
            if (qmModuleTraining is null) throw new Exception("Запись не найдена");
            var documentTrainingDto = ServiceMapper.Mapper.Map<DocumentTrainingDto>(qmModuleTraining);
            return new EntityResponseDto<DocumentTrainingDto>(documentTrainingDto);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.Other, DebugLevel.ERROR,
                $"Получение данных по документу при обучении", ex);
            throw;
        }
    }
}
