/*
 * Adds a batch of questions to a course ticket. It first checks which data area the ticket belongs
 * to and whether the user may edit that area. The new links are numbered one after another,
 * starting from the ticket's next free number. Any failure is written to the system log and then
 * rethrown to the caller.
 */
#region Usings

using System.Linq.Expressions;

using AutoMapper;

using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;

#endregion

namespace WE.Services;

/// <summary>
/// Класс, реализующий функциональность сервиса конструктора учебных материалов и тестовых заданий
/// </summary>
internal sealed partial class DesignerService : IDesignerService
{
    #region Работа с билетами учебного курса

    /// <summary>
    /// Метод выполняет добавление тестовых заданий в билет учебного курса
    /// </summary>
    /// <param name="ticketid">Идентификатор билета</param>
    /// <param name="ids">Идентификаторы вопросов</param>
    /// <returns>Задачу завершения операции</returns>
    /// <exception cref="T:System.ArgumentException">Выбрасывается при получении некорректных аргументов</exception>
    /// <exception cref="T:System.Exception">Выбрасывается при нарушении бизнес-логики или ошибке доступа к данным</exception>
    public async Task AddQuestionToTicketAsync(
        string userName,
        Guid ticketid,
        Guid[] ids)
    {
        // Failures from the checks and from the repository calls all reach the single catch below.
        try
        {
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");
            var x = await _repositoryManager.TicketRepository.GetFilialIdAsync(ticketid);
            // The root-area test runs before the null test, so root tickets get their own message.
            if (x is not null && x.Value.Equals(ReferenceKeys.DataArea.Root))
                throw new Exception(
                    "Добавление тестовых заданий в билет учебного курса корневой области данных запрещено");
            // Both a missing area and Guid.Empty count as an unknown owner.
            if (x is null || x.Value.Equals(Guid.Empty))
                throw new Exception("Не удалось определить принадлежность билета к области данных");
            var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, x);
            if (rights is null || !rights.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            // If next is 5 and ids holds three keys, the links get numbers 5, 6 and 7 in array
            // order. Duplicate keys are not filtered, so each gets its own number.
            var next = await _repositoryManager.TicketQuestionRepository.GetNextNumberAsync(ticketid);
            var list = new List<TicketQuestion>();
            foreach (var questionId in ids)
                list.Add(new TicketQuestion(next++, questionId, ticketid, rights.ProfileName));
            // All links are saved in one call, and only after every check has passed.
            await _repositoryManager.TicketQuestionRepository.AddAsync(list);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.AreaEdit,
                OperationType.Update,
                DebugLevel.ERROR,
                "Добавление тестовых заданий в билет",
                exception);
            // A bare throw keeps the original exception and its stack trace for the caller.
            throw;
        }
    }

    #endregion
}
