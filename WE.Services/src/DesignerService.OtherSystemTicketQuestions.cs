/*
 * Copies chosen testing tasks into an examination ticket as new TicketQuestion records.
 * IncludeQuestionsToTicketAsync runs a fixed chain of checks on the arguments, the ticket, its
 * programme, the caller's rights and the configured question limit. It throws on the first check
 * that fails, before anything is stored. Tasks that pass are copied field by field with fresh keys
 * and saved in one AddAsync call, and then the ticket is recounted. Every failure, argument errors
 * included, is logged and rethrown.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Extensions;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;

namespace WE.Services
{
  internal sealed partial class DesignerService : IDesignerService
  {
    public async Task IncludeQuestionsToTicketAsync(Guid[] ids, Guid ticketid, string userName)
    {
      try
      {
        if (ticketid == Guid.Empty)
          throw new ArgumentException("Не указан ключ билета");

        if (ids.Length == 0)
          throw new ArgumentException("Полученный список ключей пуст");

        // Only tasks that GetTestingsAsync finds are copied. The request is refused only when none
        // are found, so keys that match no task simply produce no entry.
        var questions = await _repositoryManager.TestingTaskRepository.GetTestingsAsync(ids);
        if (questions.Count == 0)
          throw new Exception("Записи не найдены");

        var ticket = await _repositoryManager.TicketRepository.GetTicketAsync(ticketid);
        if (ticket == null)
          throw new Exception("Запись не найдена");

        // Editing is open only while the ticket's last change, converted to local time, falls on
        // today or later. A DateOfChange whose local date is earlier than today is refused.
        if(ticket.DateOfChange.ToLocalTime().Date < DateTime.Now.Date)
          throw new Exception("Режим редактирования не активен. Необходимо открыть знания");

        if(ticket.TicketPublished)
          throw new Exception("Редактирование доступно после снятия признака готовности билетов");

        // The whole request fails if any ticket of the same programme already uses any of the
        // requested tasks, matched by KeyTestingTask.
        var tickets = await _repositoryManager.TicketRepository.GetProgramTicketsAsync(ticket.ProgramId);
        if (tickets.Any(t => ids.Contains(t.KeyTestingTask)))
          throw new Exception("Выбранные задания уже включены в тестовый комплект программы обучения");

        var rights = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, ticket.FilialId);
        if (rights == null || rights.Allowed == false)
          throw new Exception("У вас недостаточно прав для выполнения данной операции");

        var normativeSettings = await _repositoryManager.NormativeSettingsRepository.GetSettingsAsync();
        // The limit is checked only when the settings and MaxTicketQuestionCount are present, and
        // it is compared with the number of requested keys. With a limit of 10, 7 keys already
        // used and 4 requested, the total of 11 exceeds 10, so the request is refused and the
        // message offers 3.
        if(normativeSettings?.MaxTicketQuestionCount != null)
        {
          var maxCount = normativeSettings.MaxTicketQuestionCount;
          var usedIds = await _repositoryManager.TicketQuestionRepository.GetTestingsKeysAsync(ticketid);
          if (usedIds.Count + ids.Length > maxCount)
            throw new Exception($"Количество тестовых заданий в билете превысит количество, указанное в настроечных параметрах системы. Доступно для добавления: {maxCount - usedIds.Count}");
        }

        var entities = new List<Domain.Core.Entities.TicketQuestion>();
        foreach (var source in questions)
        {
          // The nested Topic, Problem and HelpReference become new objects that keep the source's
          // Ids. The ticket question, its answers and its group lines get new Guids. Confirmation
          // is reset to no date and version 0, and the change time is set to UTC now.
          entities.Add(new Domain.Core.Entities.TicketQuestion
          {
            Id = Guid.NewGuid(),
            TicketId = ticketid,
            Topic = source.TestingTask.Topic is not null ? new Domain.Core.Entities.Topic
            {
              Id = source.TestingTask.Topic.Id,
              Num = source.TestingTask.Topic.Num,
              Name = source.TestingTask.Topic.Name,
              IsSpecial = source.TestingTask.Topic.IsSpecial
            } : null,
            Problem = source.TestingTask.Problem is not null ? new Domain.Core.Entities.Problem
            {
              Id = source.TestingTask.Problem.Id,
              Num = source.TestingTask.Problem.Num,
              Name = source.TestingTask.Problem.Name
            } : null,
            Question = source.TestingTask.Question,
            Num = source.TestingTask.Num,
            Comment = source.TestingTask.Comment,
            Correct = source.TestingTask.Correct,
            HelpReference = source.TestingTask.HelpReference is not null ? new Domain.Core.Entities.HelpReference
            {
              Id = source.TestingTask.HelpReference.Id,
              Name = source.TestingTask.HelpReference.Name,
              Comment = source.TestingTask.HelpReference.Comment
            } : null,
            IsDemo = source.TestingTask.IsDemo,
            UploadOrder = source.TestingTask.UploadOrder,
            LevelOfDifficulty = source.TestingTask.LevelOfDifficulty,
            UserHasChanged = null,
            DateOfChange = DateTime.UtcNow,
            CorrectFalseQuestion = source.TestingTask.CorrectFalseQuestion,
            PairedMatching = source.TestingTask.PairedMatching,
            Confirmed = source.TestingTask.Confirmed,
            ConfirmationDate = null,
            ConfirmedVersion = 0,
            Answers = source.Answers.Select(a => new Domain.Core.Entities.QuestionAnswer
            {
              Id = Guid.NewGuid(),
              Value = a.Value,
              Num = a.Num,
              Right = a.Right
            }).ToList(),
            UsingTickets = new List<Domain.Core.Entities.UsingTicket>(),
            TicketQuestionAnswers = new List<Domain.Core.Entities.TicketQuestionAnswer>(),
            TicketUserQuestions = new List<Domain.Core.Entities.TicketUserQuestion>(),
            Groupings = source.TestingTask.Groupings.Select(a => new Domain.Core.Entities.TestTaskGroupLine
            {
              Id = Guid.NewGuid(),
              Group = new Domain.Core.Entities.QuestionTestingGroup
              {
                Id = a.QuestionTestingGroup.Id,
                Num = a.QuestionTestingGroup.Num,
                Name = a.QuestionTestingGroup.Name
              }
            }).ToList(),
            QuestionResults = new List<Domain.Core.Entities.TicketExamQuestionResult>()
          });
        }

        // Recounting runs only after the questions are stored. If AddAsync throws, the ticket is
        // not recounted.
        await _repositoryManager.TicketQuestionRepository.AddAsync(entities);
        await _repositoryManager.TicketRepository.CountTicketAsync(ticket);
      }
      catch (Exception ex)
      {
        // ArgumentException from the first checks is logged here too, under the Ui subsystem and
        // the Create operation, before the original exception is rethrown.
        await _repositoryManager.SystemLogRepository.AddAsync(Domain.Core.Enums.SubSystemType.Ui, Domain.Core.Enums.OperationType.Create, Domain.Core.Enums.DebugLevel.Error, "Включение тестового задания в тестовый комплект программы обучения", ex);
        throw;
      }
    }
  }
}
