/*
 * Selects question and task ids for a control, maps control-method flags to component types, and
 * serves and records the theory and calculation tasks of a protocol. GenerateTest gathers item ids
 * from module components and draws random unique positions through GetRandomCutArray. Opening a
 * theory or calculation task checks the protocol theme, stamps start dates through
 * SetStartTestingDate so that a second opening throws, and maps repository data to DTOs with the
 * remaining time formatted by GetTestTime. Saving first calls UpdateProtocolLeftTime, which only
 * ever lowers the stored time, and then writes answers or action records. Public methods log any
 * failure to the system log as FATAL and rethrow it.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
	internal sealed partial class TestingService : ITestingService
	{
		#region Internal methods

		/// <summary>
		/// Сгенерировать тест
		/// При составлении задания случайным образом из модулей
		/// </summary>
		private List<Guid> GenerateTest(bool includeInControlAll, IReadOnlyList<Domain.Core.QueryModels.QmModuleComponentExtended> itemsInTest)
		{
			try
			{
				List<Guid> testItems;
				// With this flag there is no random draw: every item of every component not under
				// update is taken once.
				if (includeInControlAll)
				{
					testItems = itemsInTest
									.Where(m => !m.QuestionsOnUpdating.HasValue)
									.SelectMany(x => x.Items)
									.Distinct()
									.ToList();
					return testItems;
				}

				testItems = new();
				// Counts from ungrouped components that are under update are not drawn from their
				// own component; they are added to a group's quota further down.
				var extra = 0; //Добавка из неиспользованных вопросов/заданий

				//Вытащить отдельные вопросы/задания (у которых нет группы)
				foreach (var item in itemsInTest.Where(m => string.IsNullOrEmpty(m.Grp) && m.QuestionsOnUpdating.HasValue)
					                                .GroupBy(m => m.Id))
				{

					// Only the first row of each Id is counted, so two rows for component A with
					// ItemsInTest 3 add 3, not 6.
					extra += item.Select(x => x.ItemsInTest).FirstOrDefault();
				}

				//Отдельный/е контроли были изменены. Во всех группах поменять тоже
				if (extra > 0 && itemsInTest.Count(e => !string.IsNullOrEmpty(e.Grp) && !e.QuestionsOnUpdating.HasValue) == 0)
				{
					// This branch runs when some ungrouped component is under update and no
					// grouped component is free of updates. The quota is then the summed first
					// ItemsInTest of every ungrouped component, drawn from the pooled items of the
					// components not under update.
					var qust = 0;
					foreach (var item in itemsInTest.Where(m => string.IsNullOrEmpty(m.Grp))
										            .GroupBy(m=>m.Id))
					{
						qust += item.Select(x => x.ItemsInTest).FirstOrDefault();
					}

					foreach (var item in itemsInTest.Where(m => !m.QuestionsOnUpdating.HasValue)
										            .OrderByDescending(m=>m.ItemsInTest)
										            .GroupBy(m=>m.Grp))
					{
						// Grp is not filtered here, so rows with a null Grp and rows with an empty
						// Grp can form two separate pools.
						var groupItems = item.SelectMany(e => e.Items).Distinct().ToList();
						var totalItems = groupItems.Count();
						// The reassignment carries over, so a smaller pool lowers the quota for
						// every pool after it.
						qust = totalItems < qust ? totalItems : qust;
						var randonArr = GetRandomCutArray(totalItems, qust);
						for (var i = 0; i < randonArr.Length; i++)
						{
							// An id already in the result is skipped, so ids shared between pools
							// are added once and a pool may add fewer than its quota.
							if (testItems.All(x => x != groupItems[randonArr[i]])) testItems.Add(groupItems[randonArr[i]]);
						}
					}
				}
				else
				{
					//Набрать остальные отдельные вопросы/задания (у которых нет группы)
					foreach (var item in itemsInTest.Where(m => string.IsNullOrEmpty(m.Grp) && !m.QuestionsOnUpdating.HasValue)
						                                .GroupBy(m => m.Id))
					{
						// Each ungrouped component free of updates is drawn on its own, with its
						// own ItemsInTest as the quota.
						var groupItems = item.SelectMany(e => e.Items).Distinct().ToList();
						//Сколько можно брать
						var totalItems = groupItems.Count();
						//Сколько надо взять
						var qust = item.Select(x => x.ItemsInTest).FirstOrDefault();
						//Взять вопросы, не больше, чем есть
						qust =  totalItems < qust ? totalItems : qust;
						//Сгенерировать случайный массив индексов для заданий/вопросов
						var randonArr = GetRandomCutArray(totalItems, qust);
						for (var i = 0; i < randonArr.Length; i++)
						{
							if (testItems.All(x => x != groupItems[randonArr[i]])) testItems.Add(groupItems[randonArr[i]]);
						}
					}

					//Набрать задания/вопросы из групп
					foreach (var item in itemsInTest.Where(m => !string.IsNullOrEmpty(m.Grp) && !m.QuestionsOnUpdating.HasValue)
						                                .OrderByDescending(m => m.ItemsInTest)
						                                .GroupBy(m => m.Grp))
					{
						// Groups come in order of their largest ItemsInTest, because GroupBy keeps
						// the order of first appearance after the descending sort.
						var groupItems = item.SelectMany(e => e.Items).Distinct().ToList();
						var totalItems = groupItems.Count();
						// After the sort, the first row holds the group's largest ItemsInTest, and
						// that is the quota.
						var qust = item.Select(x => x.ItemsInTest).FirstOrDefault();
						qust += extra;
						// The extra count goes only to the first group: with extra 2, a quota of 5
						// and 6 distinct items, qust becomes 7 and is then capped at 6.
						extra = 0;
						qust = totalItems < qust ? totalItems : qust;
						var randonArr = GetRandomCutArray(totalItems, qust);
						for (var i = 0; i < randonArr.Length; i++)
						{
							if (testItems.All(x => x != groupItems[randonArr[i]])) testItems.Add(groupItems[randonArr[i]]);
						}
					}
				}

				return testItems;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Сгенерировать "случайный" массив индексов вопросов
		/// </summary>
		private int[] GetRandomCutArray(int totalQuestions, int questionsInTest)
		{
			try
			{
				// Returns questionsInTest distinct indices in the range 0 to totalQuestions - 1;
				// callers cap questionsInTest at totalQuestions first.
				var answer = new int[questionsInTest];
				var rnd = new Random();
				int z;
				var control = 0; //Временный костыль, чтобы не зависало при компиляции теста
				for (var i = 0; i < questionsInTest; i++)
				{
					z = rnd.Next(totalQuestions);
					// Only the slots filled so far are checked; on a repeat, i-- makes the same
					// slot draw again.
					if (!answer.Take(i).Contains(z))
					{
						answer[i] = z;
					}
					else
					{
						i--;
					}
					// The counter counts every draw, repeats included, so the loop stops after
					// 10000 draws even with slots still unfilled.
					control++;
					if (control > 10000) break;
				}
				// When every question is needed, or the draw limit was hit, the result becomes
				// 0..n-1 in order; for 4 of 4 it is always [0, 1, 2, 3].
				if (totalQuestions == questionsInTest || control > 10000)
					for (var i = 0; i < questionsInTest; i++)
						answer[i] = i;
				return answer;
			}
			catch
			{
				// An exception, such as a negative size, yields an empty array, so the caller adds
				// nothing for that pool.
				return new int[0];
			}
		}

		/// <summary>
		/// Определить типы компонентов для выборки из бд на основании формы управления
		/// </summary>
		private List<ComponentType> ControlMethodsToContentTypes(ControlComponents controlMethods)
		{
			try
			{
				// Each set flag adds one type in a fixed order; TestTask maps to Theory, and if no
				// flag is set the list is empty.
				var types = new List<ComponentType>();
				if ((controlMethods & ControlComponents.TestTask) > 0) types.Add(ComponentType.Theory);
				if ((controlMethods & ControlComponents.SequenceTask) > 0) types.Add(ComponentType.SequenceTask);
				if ((controlMethods & ControlComponents.CalculationTask) > 0) types.Add(ComponentType.CalculationTask);
				if ((controlMethods & ControlComponents.Training) > 0) types.Add(ComponentType.Training);
				return types;
			}
			catch
			{
				throw;
			}
		}

		#endregion

		#region  Methods for theory task

		/// <summary>
		/// Получить информацию о задании типа "теория"
		/// </summary>
		public async System.Threading.Tasks.Task<EntityResponseDto<ProtocolTheoryTestingDataDto>> GetTheoryTestingDataAsync(Guid protocolId, Guid themeId)
		{
			try
			{
				// The theme must exist within this protocol; otherwise the call fails before any
				// start date is written.
				var protocolTestingData = await _repositoryManager
					                                .ProtocolRepository
					                                .GetProtocolThemeTestingDataAsync(protocolId, themeId);
				if (protocolTestingData == null || protocolTestingData.ProtocolTheme == null) throw new Exception("Протокол не найден");
				var questionIds = await _repositoryManager
					                        .ProtocolQuestionRepository
					                        .GetQuestionIdsInThemeAsync(themeId);
				// The first id in the list is loaded below, so at least one question is required.
				if (questionIds.Count == 0) throw new Exception("Тестовые задания не найдены");

				//Если был старт выполнения задания - нет повторений (возобновлений)
				if (!protocolTestingData.ProtocolTheme.StartTestingDate.HasValue)
				{
					await SetStartTestingDate(protocolId, themeId); //При генерации контроля старт есть у всех заданий. Другие задания тоже отмечаются, хотя их пока не генерировали
				}
				else
				{
					// On a repeat opening, the call without a theme id stamps start dates on the
					// protocol's themes that have none before the error is thrown.
					await SetStartTestingDate(protocolId);
					throw new Exception("Повторный контроль по выбранному заданию запрещен");
				}
				var theoryTestingData = ServiceMapper.Mapper.Map<ProtocolTheoryTestingDataDto>(protocolTestingData);
				// The client gets every question id of the theme but only the first question in
				// full; the others are fetched one by one through SaveProtocolTheoryAnswersAsync.
				theoryTestingData.QuestionIds = questionIds;
				var question = await _repositoryManager
					                     .ProtocolQuestionRepository
					                     .GetQuestionAsync(questionIds[0]);
				if (question == null) throw new Exception("Первое задание последовательности не найдено");
				theoryTestingData.FirstQuestion = ServiceMapper.Mapper.Map<ProtocolQuestionDto>(question);
				theoryTestingData.FirstQuestion.TestTime = GetTestTime(protocolTestingData.LeftTime);
				return new EntityResponseDto<ProtocolTheoryTestingDataDto> (theoryTestingData);
			}
			catch (Exception ex)
			{
				// The failure is logged and then rethrown with its stack intact, so callers still
				// see the original exception.
				await _repositoryManager 
					.SystemLogRepository
					.AddAsync(SubSystemType.Server, OperationType.Read, DebugLevel.FATAL, "Загрузка информации о задании типа теория", ex);
				throw;
			}
		}

		/// <summary>
		/// Добавить дату начала выполнения задания в ProtocolThemes
		/// </summary>
		private async System.Threading.Tasks.Task SetStartTestingDate(Guid protocolId, Guid? themeId = null)
		{
			try
			{
				var themes = await _repositoryManager.ProtocolThemeRepository.GetThemesNotStartedAsync(protocolId, themeId);
				// An empty result means no theme is left without a start, so no update is sent.
				if (themes.Count == 0) return;
				foreach (var theme in themes)
					theme.SetStartTestingDate();
				await _repositoryManager
					.ProtocolThemeRepository
					.UpdateAsync(themes);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Сохранить ответы на задание типа Теория
		/// </summary>
		public async System.Threading.Tasks.Task<EntityResponseDto<ProtocolQuestionDto>> SaveProtocolTheoryAnswersAsync(Guid protocolId, Guid questionId, Guid? nextQuestionId, int testTime, List<ProtocolAnswerDto> answers)
		{
			try
			{
				// The remaining time is saved before the answers, so it is stored even if the
				// answer update fails.
				var leftTime = await UpdateProtocolLeftTime(protocolId, testTime);

				var protocolAnswers = await _repositoryManager
					                          .ProtocolAnswerRepository
					                          .GetAnswersByQuestionIdAsync(questionId);
				// Each stored answer takes the submitted value with the same Id; one missing from
				// the submitted list is set to the default of Answer.
				foreach (var it in protocolAnswers)
					it.Answer = answers.Where(x => x.Id == it.Id).Select(x => x.Answer).FirstOrDefault();
				await _repositoryManager
					.ProtocolAnswerRepository
					.UpdateAsync(protocolAnswers);

				// A null next id ends the test, and the client is sent a question DTO with an
				// empty Guid.
				if (!nextQuestionId.HasValue)
					//пустой идентификатор - признак окончания теста
					return new EntityResponseDto<ProtocolQuestionDto> (new ProtocolQuestionDto(Guid.Empty));
				var question = await _repositoryManager
					                     .ProtocolQuestionRepository
					                     .GetQuestionAsync(nextQuestionId.Value);
                
				if (question == null) throw new Exception("Тестовое задание не найдено");
				var nextProtocolQuestion = ServiceMapper.Mapper.Map<ProtocolQuestionDto>(question);
				nextProtocolQuestion.TestTime = GetTestTime(leftTime);

				return new EntityResponseDto<ProtocolQuestionDto>(nextProtocolQuestion);
			}
			catch (Exception ex)
			{
				await _repositoryManager
					.SystemLogRepository
					.AddAsync(SubSystemType.Server, OperationType.Read, DebugLevel.FATAL, "Сохранение ответов", ex);
				throw;
			}
		}

		/// <summary>
		/// Привести время к нормальному виду
		/// </summary>
		private string GetTestTime(int leftTime)
		{
			// Seconds become "minutes:seconds" without zero padding: 125 gives "2:5", and -65
			// gives "-1:-5".
			var minutes = leftTime / 60;
			var seconds = leftTime - (minutes * 60);
			return minutes + ":" + seconds;
		}

		/// <summary>
		/// Обновить время
		/// </summary>
		private async System.Threading.Tasks.Task<int> UpdateProtocolLeftTime(Guid protocolId, int testTime)
		{
			try
			{
				//Это дабавочный контроль на случай проблем с сохранением времени в клиенте. Во время выполнения задания (нажатия кнопок) и сетевых проблемах время в таблице может быть больше,
				//чем время выполнения задания по всему контролю (последний раз отправленное), которое пытаются сохранить
				var protocol = await _repositoryManager.ProtocolRepository.GetAsync(protocolId);
				// A missing protocol yields 0 remaining seconds, which GetTestTime shows as "0:0".
				if (protocol == null) return 0;
				
				// The stored time only goes down: with 600 stored, 580 from the client is saved
				// and returned, while 620 leaves 600 in place and returns it.
				if (protocol.LeftTime > testTime)
				{
					protocol.LeftTime = testTime;
					await _repositoryManager
						.ProtocolRepository
						.UpdateAsync(protocol);
					return testTime;
				}
				
				return protocol.LeftTime; 
			}
			catch
			{
				throw;
			}
		}

		#endregion

		#region Methods for programmable task

		/// <summary>
		/// Получить информацию о задании типа "Расчёт"
		/// </summary>
		public async System.Threading.Tasks.Task<EntityResponseDto<ProtocolProgrammableTestingDataDto>> GetProgrammableTestingDataAsync(Guid protocolId, Guid themeId, string path)
		{
			try
			{
				var protocolInfo = await _repositoryManager
					                             .ProtocolRepository
					                             .GetProtocolThemeTestingDataAsync(protocolId, themeId);
				// OptionOriginId is required because it is the key for the option lookup below.
				if (protocolInfo == null || protocolInfo.ProtocolTheme == null || !protocolInfo.ProtocolTheme.OptionOriginId.HasValue) throw new Exception("Протокол не найден или поврежден");

				//Если был старт выполнения задания - нет повторений (возобновлений)
				if (!protocolInfo.ProtocolTheme.StartTestingDate.HasValue)
				{
					
					await SetStartTestingDate(protocolId, themeId);  //При генерации контроля старт есть у всех заданий. Другие задания тоже отмечаются, хотя их пока не генерировали
				}
				else
				{
					await SetStartTestingDate(protocolId);
					throw new Exception("Повторный контроль по выбранному заданию запрещен");
				}
				var programmableData = ServiceMapper.Mapper.Map<ProtocolProgrammableTestingDataDto>(protocolInfo);
				programmableData.TestTime = GetTestTime(protocolInfo.LeftTime);

				// Unlike the other repository calls, this one is synchronous.
				var data = _repositoryManager.ProgrammableOptionRepository.GetProgrammableOptionTestData(protocolInfo.ProtocolTheme.OptionOriginId.Value);
				if (data == null) throw new Exception("Задание не найдено");

				programmableData.Algorithm = data.Algorithm;
				// MFN0 and FN0 are compared case-insensitively through ToUpper. A missing MFN0 is
				// added with the option's allowable penalty and a missing FN0 with "0", so the
				// client always gets both rows.
				programmableData.InteractiveTable = ServiceMapper.Mapper.Map<List<ProgrammableInteractiveTableDto>>(data.Variables);
				
				//Если нет FN0 или MFN0, то добавить
				if (programmableData.InteractiveTable.Count(m => m.Name.ToUpper() == "MFN0") == 0)
					programmableData.InteractiveTable.Add(new ProgrammableInteractiveTableDto("MFN0", data.AllowablePenalty.ToString(), "Максимально допустимый штраф", false));
				if (programmableData.InteractiveTable.Count(m => m.Name.ToUpper() == "FN0") == 0)
					programmableData.InteractiveTable.Add(new ProgrammableInteractiveTableDto("FN0",  "0", "Текущий штраф", false));
				if (data.FileData is {Length: >0})
				{
					// The help file is named after the theme id plus the stored extension.
					// FileMode.Create overwrites any earlier file with that name in path.
					programmableData.HelpFileName = $"{themeId}{data.Extension}";
					using System.IO.FileStream fs = new (System.IO.Path.Combine(path, programmableData.HelpFileName), System.IO.FileMode.Create);
					fs.Write(data.FileData, 0, data.FileData.Length);
					fs.Close();

				}

				return new EntityResponseDto<ProtocolProgrammableTestingDataDto> (programmableData);
			}
			catch (Exception ex)
			{
				await _repositoryManager
					.SystemLogRepository
					.AddAsync(SubSystemType.Server, OperationType.Read, DebugLevel.FATAL, "Загрузка информации о задании типа «Расчёт»", ex);
				throw;
			}
		}

		/// <summary>
		/// Сохранить ответы на задание типа Расчёт
		/// </summary>
		public async System.Threading.Tasks.Task<EntityResponseDto<string>> SaveProtocolProgrammableAnswersAsync(Guid protocolId, Guid themeId, int testTime,
			                                                                                  int numLine, string textLine,
			                                                                                  double currentFine, int actionType)
		{
			try
			{
				var leftTime = await UpdateProtocolLeftTime(protocolId, testTime);
				
				// Each call adds a new record of line number, text, current fine and action type;
				// earlier records are never updated.
				await _repositoryManager
					.ProtocolProgrammableTaskRepository
					.AddAsync(new ProtocolProgrammableTask(themeId, numLine, textLine, currentFine, actionType));

				// The response carries only the remaining time, formatted the same way as in the
				// load call.
				return new EntityResponseDto<string> (GetTestTime(leftTime));
			}
			catch (Exception ex)
			{
				await _repositoryManager
					.SystemLogRepository
					.AddAsync(SubSystemType.Server, OperationType.Read, DebugLevel.FATAL, "Сохранение отверов при решении задания типа «Расчёт»", ex);
				throw;
			}
		}

		#endregion
	}
}
