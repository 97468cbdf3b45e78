/*
 * Validates a new course model and stores it as a Program entity through the repository manager,
 * as part of the partial DesignerService. It checks required fields, rejects the root data area,
 * asks the user repository whether the user may edit the target filial, fills a missing filial
 * from the editor's own, and folds selected control values into bit flags before adding the
 * entity. Any failure is written to the system log and rethrown.
 */
using AutoMapper.Configuration.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Domain.Core.Entities;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services
{
    /// <summary>
    /// Сервис для управления элементами первой закладки редактора УМК
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Добавление новой дисциплины в УМК или режим самостоятельного обучения
        /// </summary>
        public async Task CreateAsync(CourseDto program, string userName)
        {
            try
            {
                // Name and testing regulation are the required fields; a null model also fails
                // here.
                if (program == null || string.IsNullOrEmpty(program.Name) || program.TestingRegulationId == null)
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                
                if (program.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового учебного курса в корневой области данных запрещено");
                }
                
                //Определение пользователя в рамках контекста базы данных
                var editor = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, program.FilialId);

                // The rights lookup runs before the filial is defaulted, so a null FilialId is
                // passed to it as is.
                if (editor == null || !editor.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                if (program.FilialId == null)
                {
                    // The editor's own filial replaces the missing one, and the root check is
                    // repeated because that filial may itself be root.
                    program.FilialId = editor.FilialId;
                    if (program.FilialId == ReferenceKeys.DataArea.Root)
                    {
                        throw new Exception("Создание нового учебного курса в корневой области данных запрещено");
                    }
                }

                // The internal-only flag is accepted only when the course stays in the editor's
                // own filial.
                if (editor.FilialId != program.FilialId && program.Internal)
                {
                    throw new Exception("У вас недостаточно прав для установки признака «Доступен только внутри области данных»");
                }

                // Each selected value is OR-ed into one flag set, so values 1 and 4 give 5; a null
                // list gives 0, and an empty list also yields the seed 0.
                var requiredTestingValue = program.RequiredTestingValues == null
                    ? 0
                    : program.RequiredTestingValues.Aggregate((ControlComponents)0,
                        (current, value) => current | (ControlComponents)value);
                var intermediateAttestationValue = program.IntermediateAttestationValues == null
                    ? 0
                    : program.IntermediateAttestationValues.Aggregate((ControlComponents)0,
                        (current, value) => current | (ControlComponents)value);

                // Arguments are positional and must follow the Program constructor order; the
                // profile name comes from the rights lookup.
                await _repositoryManager.CourseRepository.AddAsync(new Program
                (
                    program.Num,
                    program.Name,
                    program.TestingRegulationId,
                    program.Internal,
                    program.IncludeInControlAll,
                    program.AvailableForLearning,
                    program.ShowProtocol,
                    requiredTestingValue,
                    intermediateAttestationValue,
                    program.IntermediateAttestationBall,
                    program.FilialId,
                    program.DepartmentId,
                    editor.ProfileName
                ));
            }
            catch (Exception exc)
            {
                // Validation errors and repository errors are both logged here.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Edtr,
                    OperationType.Create,
                    DebugLevel.ERROR,
                    "Создание нового учебного курса",
                    exc, 
                    userName);
                
                // Rethrowing with throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
