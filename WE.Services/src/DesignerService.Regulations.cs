/*
 * Implements the designer's service calls for testing regulations: create, update, next-number
 * lookup and a report export. Create and update check the DTO, refuse the root data area and ask
 * the user repository for edit rights on the target area. Only a user of that same area may set
 * the Internal flag; the regulation is then built or changed with the profile name from the rights
 * lookup and saved. Every method runs its body in one try block that writes any exception to the
 * system log as a Designer error and rethrows it, so callers still get the original failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Services.Contracts;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class DesignerService
{
    #region ServerCall

    /// <inheritdoc />
    public async Task AddTestingRegulationAsync(TestingRegulationDto regulation, string userName)
    {
        try
        {
            // Name is the only field checked here, and an empty string fails the same way as null.
            // The ArgumentException is caught below, logged and rethrown like every other failure.
            if (regulation is null || string.IsNullOrEmpty(regulation.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // Root is compared before the rights lookup, so a null FilialId passes here and is
            // only filled in later from the user's area; a Root value filled in there is checked again.
            if (regulation.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Создание нового регламента контроля в корневой области данных запрещено");
            }

            // Rights are requested for the DTO's FilialId, which may still be null here. The
            // returned FilialId is the user's own area, which is used both to fill a missing area
            // and for the Internal check.
            var userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(
                userName, regulation.FilialId);
            // The pattern rejects both a null result and a result with Allowed set to false.
            if (userRights is not { Allowed: true })
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            if (regulation.FilialId == null)
            {
                // This changes the caller's DTO as well. Example: a DTO with no area from a user
                // of area X is saved in X. A user whose own area is Root is stopped by the check
                // just below.
                regulation.FilialId = userRights.FilialId;
                if (regulation.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового регламента контроля в корневой области данных запрещено");
                }
            }

            // When the area was filled in from the user's own area the two values match, so
            // Internal is refused only when the user creates in an area other than their own.
            if (userRights.FilialId != regulation.FilialId && regulation.Internal)
            {
                throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
            }

            // The profile name stored with the entity comes from the rights lookup, not from the
            // userName argument.
            var entity = new TestingRegulation(
                regulation.Num, regulation.Name, regulation.Internal, regulation.EvaluationType,
                regulation.AssessmentType, regulation.TestTime, regulation.NextTesting, regulation.Commission,
                regulation.ShowHint, regulation.Excellent, regulation.Good, regulation.Satisfactorily,
                regulation.BoostFactor, regulation.NotFullAnswer, regulation.FinishIfUnsatisfactory,
                regulation.SetMaxPoint, regulation.HideRemainingTime, regulation.RspType, regulation.ExamRecording,
                regulation.FilialId, userRights.ProfileName);

            await _repositoryManager.TestingRegulationRepository.AddAsync(entity);
        }
        catch (Exception exception)
        {
            // The log entry is written before the rethrow. If writing it throws, that new
            // exception is what reaches the caller.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Designer, OperationType.Create, DebugLevel.ERROR,
                "Создание регламента контроля", exception, userName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task UpdateTestingRegulationAsync(TestingRegulationDto regulation, string userName)
    {
        try
        {
            if (regulation is null || string.IsNullOrEmpty(regulation.Name))
            {
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
            }

            // The stored record, not the DTO, drives the area and rights checks that follow.
            var dbRegulation = await _repositoryManager.TestingRegulationRepository.GetAsync(regulation.Id);
            if (dbRegulation is null)
            {
                throw new Exception("Запись не найдена");
            }
            
            // Root regulations are refused before any rights lookup, whatever rights the user
            // holds.
            if (dbRegulation.FilialId == ReferenceKeys.DataArea.Root)
            {
                throw new Exception("Редактирование регламента контроля корневой области данных запрещено");
            }

            var userRights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(
                userName, dbRegulation.FilialId);
            if (userRights is not { Allowed: true })
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // Like the rights check, this reads the stored area, so only a user of that area may
            // set Internal.
            if (userRights.FilialId != dbRegulation.FilialId && regulation.Internal)
            {
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");
            }

            // The area is taken from the stored record, not the DTO, so an update can never move a
            // regulation to another area.
            dbRegulation.Update(
                regulation.Num, regulation.Name, regulation.Internal, regulation.EvaluationType,
                regulation.AssessmentType, regulation.TestTime, regulation.NextTesting, regulation.Commission,
                regulation.ShowHint, regulation.Excellent, regulation.Good, regulation.Satisfactorily,
                regulation.BoostFactor, regulation.NotFullAnswer, regulation.FinishIfUnsatisfactory,
                regulation.SetMaxPoint, regulation.HideRemainingTime, regulation.RspType, regulation.ExamRecording,
                dbRegulation.FilialId, userRights.ProfileName);

            await _repositoryManager.TestingRegulationRepository.UpdateAsync(dbRegulation);
        }
        catch (Exception exception)
        {
            // The null-conditional is needed because regulation may be null when the first check
            // threw. In that case the message carries no Id.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Designer, OperationType.Update, DebugLevel.ERROR,
                $"Обновление регламента контроля {regulation?.Id}", exception, userName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<SimpleResponseDto<int>> GetNextTestingRegulationNumberAsync(Guid? filialId)
    {
        try
        {
            // filialId is passed through unchanged, null included.
            var value = await _repositoryManager.TestingRegulationRepository.GetNextNumberAsync(filialId);
            return new SimpleResponseDto<int>(value);
        }
        catch (Exception exception)
        {
            // No user name is available in this call, so none is logged.
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR,
                "Получение следующего номера регламента контроля", exception, null);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<FileDto> GetTestingRegulationReportAsync(SearchTableDto search, string userName, string format, string template)
    {
        try
        {
            // The user's area is passed to the predicate builder together with the search
            // settings.
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            var predicate = GetTestingRegulationSearchPredicate(search, filialId);
            var order = GetTestingRegulationOrderPredicate(search);
            // Skip is (page - 1) * rows, so page 3 with 20 rows skips 40 and takes 20. The report
            // therefore holds only the requested page, not the whole list.
            var items = await _repositoryManager.TestingRegulationRepository.GetTestingRegulationsAsync(
                predicate, order, (search.page - 1) * search.rows, search.rows);
            // Entities are mapped to table DTOs with the shared static mapper. The generator then
            // turns them into bytes in the requested format and template.
            var bytes = _reportGenerator.BuildTestingRegulationReport(Mapper.ServiceMapper.Mapper.Map<IReadOnlyList<TestingRegulationTableDto>>(items), format, template);
            // The file gets a fixed title, and its format is the one the caller asked for.
            return new FileDto("Регламенты контроля", format, bytes);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Designer, OperationType.Read, DebugLevel.ERROR, 
                "Экспорт справочника регламентов контроля", exception, null);
            throw;
        }
    }

    #endregion
}
