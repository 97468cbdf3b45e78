/*
 * Runs the exam-side flow for training and sequence tasks and scores a finished protocol theme.
 * The load methods check that the theme exists and has not been started, mark it started, build a
 * client DTO from the stored option and write any help file into the given folder. The save
 * methods first update the protocol's remaining time, then record the student's action or answer;
 * for sequences they also create and return the next step. CalculateProtocolByThemeAsync chooses a
 * scoring routine by component type, stores the mark only when it changed, and either returns the
 * next theme or closes testing. Every public method logs failures to the system log before
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WE.Services.Interfaces.Business;
using WE.Common;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Mapper;
using WE.Domain.Core.QueryModels;
using System.IO;
using WE.Domain.Core.Entities;

namespace WE.Services
{
    internal sealed partial class TestingService : ITestingService
    {
        /// <summary>
        /// Builds the training exercise for one theme: schema elements with their start states, a
        /// graph of allowed actions as vertices and parent-to-child edges, the fine limits and an
        /// optional help file saved under the given path.
        /// </summary>
        public async Task<EntityResponseDto<ProtocolTrainingTestingDataDto>> GetTrainingTestingDataAsync(Guid protocolId, Guid themeId, string path)
        {
            try
            {
                var protocolInfo = await _repositoryManager.ProtocolRepository.GetProtocolThemeTestingDataAsync(protocolId, themeId);
                // The theme must point at an origin option; without OptionOriginId there is no
                // exercise to load.
                if (protocolInfo == null || protocolInfo.ProtocolTheme == null || !protocolInfo.ProtocolTheme.OptionOriginId.HasValue)
                    throw new Exception("Протокол не найден или поврежден");

                // A theme that already has a start date is not run again: SetStartTestingDate is
                // called with only the protocol id, then the call fails.
                if (protocolInfo.ProtocolTheme.StartTestingDate != null)
                {
                    await SetStartTestingDate(protocolId);
                    throw new Exception("Повторный контроль по выбранному заданию запрещен");
                }
                // The start is recorded before the DTO is built, so any later failure in this
                // method still leaves the theme marked as started.
                await SetStartTestingDate(protocolId, themeId);

                var testingInfo = ServiceMapper.Mapper.Map<ProtocolTrainingTestingDataDto>(protocolInfo);
                testingInfo.TestTime = GetTestTime(protocolInfo.LeftTime);

                var originOption = _repositoryManager.TrainingOptionRepository.GetTrainingOptionTestData(protocolInfo.ProtocolTheme.OptionOriginId.Value);
                if (originOption == null)
                    throw new Exception($"Задание не найдено");

                testingInfo.TrainingId = originOption.TrainingId;
                // Fines is a two-slot array whose order the client depends on: index 0 is
                // NotScriptedPenalty, index 1 is AllowablePenalty.
                testingInfo.Fines = new[] { originOption.NotScriptedPenalty, originOption.AllowablePenalty };
                testingInfo.Elems = ServiceMapper.Mapper.Map<List<TrainingSchemaElemDto>>(originOption.Elems);

                // Vertices are de-duplicated on the triple (schema element id, action name,
                // number). Two graph rows differing only in penalty or comment yield one vertex,
                // and the first row's penalty and comment are kept.
                foreach (var m in originOption.Graphs)
                    if (testingInfo.V.Where(mm => mm.Id == m.TrainingSchemaId && mm.Action == m.ActionName && mm.Num == m.Num).FirstOrDefault() == null)
                        testingInfo.V.Add(new TrainingVertexDto(m.TrainingSchemaId, m.Num.GetValueOrDefault(), m.ActionName, m.Penalty.GetValueOrDefault(), m.Comment));

                // Rows with a null or zero ParentNum are roots and get no incoming edge. For the
                // rest, an edge is added from every vertex whose Num equals ParentNum, so a parent
                // number shared by several vertices gives several edges into the same child.
                foreach (var m in originOption.Graphs.Where(m => m.ParentNum.HasValue && m.ParentNum.Value != 0))
                foreach (var i in testingInfo.V.Where(mm => mm.Num == m.ParentNum))
                    testingInfo.E.Add(new TrainingEdgeDto(new TrainingVertexDto(i.Id, i.Num, i.Action, i.Fine, i.Msg), new TrainingVertexDto(m.TrainingSchemaId, m.Num.GetValueOrDefault(), m.ActionName, m.Penalty.GetValueOrDefault(), m.Comment)));

                // Saved schema states override the start state of matching elements; states whose
                // id matches no element are ignored.
                foreach (var m in originOption.SchemaStates)
                {
                    var testingSchElem = testingInfo.Elems.FirstOrDefault(mm => mm.Id == m.Id);
                    if (testingSchElem != null)
                    {
                        // Container elements do not take the state fields. Their direct children
                        // (ParentId equal to the container id) are removed from the list and the
                        // container gets Moveground "off"; grandchildren are not matched by this
                        // filter.
                        if (testingSchElem.ElementType is SchemaElementType.Cabinet or SchemaElementType.Group or SchemaElementType.Tools)
                        {
                            testingInfo.Elems.RemoveAll(x => (x.ParentId == m.Id));
                            testingSchElem.Moveground = "off";
                        }
                        else
                        {
                            testingSchElem.Install = m.Install;
                            testingSchElem.Onoff = m.Onoff;
                            testingSchElem.Opertok = m.Opertok;
                            testingSchElem.Poster = m.Poster;
                            testingSchElem.State = m.State;
                        }
                    }
                }
                // The help file name is the theme id plus the stored extension, e.g. a theme id
                // followed by ".pdf". The name is set whenever an extension exists, even if no
                // bytes are found to write.
                if (!String.IsNullOrEmpty(originOption.FileExtension))
                {
                    testingInfo.HelpFileName = $"{themeId}{originOption.FileExtension}";
                    var fileData = _repositoryManager.TrainingOptionRepository.GetTrainingOptionFileData(protocolInfo.ProtocolTheme.OptionOriginId.Value);
                    if (fileData != null && fileData.Data.Length > 0)
                    {
                        // FileMode.Create overwrites an existing file with the same name, so
                        // loading the same theme again replaces the earlier copy.
                        using (var stream = new FileStream(Path.Combine(path, testingInfo.HelpFileName), FileMode.Create))
                        {
                            stream.Write(fileData.Data, 0, fileData.Data.Length);
                            stream.Close();
                        }
                    }
                }
                return new EntityResponseDto<ProtocolTrainingTestingDataDto>(testingInfo);
            }
            catch (Exception e)
            {
                // Any failure, including the repeated-start refusal above, is logged at FATAL
                // level and then rethrown unchanged to the caller.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolTesting, OperationType.Read, DebugLevel.FATAL, "Загрузка информации о задании типа «Тренировка»", e);
                throw;
            }
        }
        /// <summary>
        /// Records one student action in a training exercise. Remaining time is updated first, from
        /// the client's testTime, and the value it returns is formatted into the response, so the
        /// client gets the time left after this call.
        /// </summary>
        public async Task<EntityResponseDto<string>> SaveProtocolTrainingAnswersAsync(Guid protocolId, Guid themeId, int testTime, int numLine, string textLine, double currentFine, double operationPenalty, int actionType)
        {
            try
            {
                var leftTime = await UpdateProtocolLeftTime(protocolId, testTime);

                // Each call adds a new ProtocolTraining row; nothing is updated in place, so the
                // stored rows form the action log that CalcTrainingTaskMark later reads.
                var protocolTraining = new ProtocolTraining(themeId, numLine, textLine, currentFine, operationPenalty, actionType);
                await _repositoryManager.ProtocolTrainingRepository.AddAsync(protocolTraining);
                return new EntityResponseDto<string>(GetTestTime(leftTime));
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolTesting, OperationType.Read, DebugLevel.FATAL, "Сохранение операции при выполнении задания типа «Тренировка»", e);
                throw;
            }
        }
        /// <summary>
        /// Starts a sequence task: applies the same start-once check as the training loader,
        /// creates protocol step number 1 from the option's first test item and returns it with its
        /// answers and the remaining time.
        /// </summary>
        public async Task<EntityResponseDto<ProtocolSequenceTestingDataDto>> GetSequenceTestingDataAsync(Guid protocolId, Guid themeId, string path)
        {
            try
            {
                var protocolInfo = await _repositoryManager.ProtocolRepository.GetProtocolThemeTestingDataAsync(protocolId, themeId);
                if (protocolInfo == null || protocolInfo.ProtocolTheme == null || !protocolInfo.ProtocolTheme.OptionOriginId.HasValue)
                    throw new Exception("Протокол не найден или поврежден");
                if (protocolInfo.ProtocolTheme.StartTestingDate != null)
                {
                    await SetStartTestingDate(protocolId);
                    throw new Exception("Повторный контроль по выбранному заданию запрещен");
                }
                await SetStartTestingDate(protocolId, themeId);

                var sequenceTestingInfo = ServiceMapper.Mapper.Map<ProtocolSequenceTestingDataDto>(protocolInfo);

                var originOption = await _repositoryManager.SequenceOptionRepository.GetAsync(protocolInfo.ProtocolTheme.OptionOriginId.Value);
                if (originOption == null)
                    throw new Exception($"Задание не найдено");

                // A sequence must name its first item; otherwise no step can be created and the
                // call fails.
                if (originOption.FirstTestItemId == null)
                    throw new Exception($"Не указано первое задание последовательности");

                sequenceTestingInfo.AllowablePenalty = originOption.AllowablePenalty;
                var firstTestItem = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemAndGraphAsync(originOption.Id, originOption.FirstTestItemId.Value);
                if (firstTestItem == null)
                    throw new Exception("Не найдено первое задание последовательности");

                // Step numbering starts at 1 here; SaveProtocolSequenceAnswersAsync gives each
                // following step the client's current number plus one.
                var currSequenceItem = new ProtocolSequenceItem(themeId, 1, firstTestItem.Name, firstTestItem.TestItemType);
                sequenceTestingInfo.CurrentTestItem = new ProtocolSequenceTestItemDto(currSequenceItem.Id, currSequenceItem.Name, currSequenceItem.TestItemType);
                foreach (var m in firstTestItem.AnswerInGraphs)
                {
                    // Every answer in the item's graph is copied into a protocol answer, keeping
                    // NextTestItemId, which decides where the sequence branches after this answer.
                    var protocolSequenceAnswer = new ProtocolSequenceAnswer(currSequenceItem.Id, m.Num, m.Name, m.Numeric, m.Prec, m.Ball, m.Operand, m.Message, m.NextTestItemId);
                    // The DTO carries the protocol answer's own Id, not the graph row's, so the
                    // answerId the client later sends back finds this stored copy.
                    sequenceTestingInfo.CurrentTestItem.Answers.Add(new ProtocolSequenceAnswerDto(protocolSequenceAnswer.Id, protocolSequenceAnswer.Name, protocolSequenceAnswer.Numeric, protocolSequenceAnswer.Prec, protocolSequenceAnswer.Ball, protocolSequenceAnswer.Operand, protocolSequenceAnswer.Message, protocolSequenceAnswer.NextTestItemId));
                    currSequenceItem.SequenceAnswers.Add(protocolSequenceAnswer);
                }
                // The step and its answers are saved together through the item's SequenceAnswers
                // collection.
                await _repositoryManager.ProtocolSequenceItemRepository.AddAsync(currSequenceItem);

                // Here the file is written whenever the option holds bytes; if FileExtension is
                // null the name is just the theme id.
                if (originOption.FileData != null && originOption.FileData.Length > 0)
                {
                    sequenceTestingInfo.HelpFileName = $"{themeId}{originOption.FileExtension}";
                    using (FileStream sourceStream = new FileStream(Path.Combine(path, sequenceTestingInfo.HelpFileName), FileMode.Create))
                    {
                        sourceStream.Write(originOption.FileData, 0, originOption.FileData.Length);
                        sourceStream.Close();
                    }
                }
                sequenceTestingInfo.CurrentTestItem.TestTime = GetTestTime(protocolInfo.LeftTime);
                return new EntityResponseDto<ProtocolSequenceTestingDataDto>(sequenceTestingInfo);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolTesting, OperationType.Read, DebugLevel.FATAL, "Загрузка информации о задании типа «Последовательность»", e);
                throw;
            }
        }
        /// <summary>
        /// Saves the student's value for one answer and moves the sequence forward along that
        /// answer's NextTestItemId.
        /// </summary>
        public async Task<EntityResponseDto<ProtocolSequenceTestItemDto>> SaveProtocolSequenceAnswersAsync(Guid protocolId, Guid themeId, int testTime, Guid answerId, double answer, int currentTestItemNum)
        {
            try
            {
                var leftTime = await UpdateProtocolLeftTime(protocolId, testTime);

                var protocolAnswer = await _repositoryManager.ProtocolSequenceAnswerRepository.GetAsync(answerId);
                if (protocolAnswer == null)
                    throw new Exception("Запись не найдена");
                // The answer value is stored before the branch check, so the last answer in a
                // sequence is also persisted.
                protocolAnswer.Answer = answer;
                await _repositoryManager.ProtocolSequenceAnswerRepository.UpdateAsync(protocolAnswer);

                // An answer with no next item ends the sequence; the client receives a test item
                // DTO whose id is Guid.Empty as the end signal, with no answers and no time.
                if (protocolAnswer.NextTestItemId == null)
                    return new EntityResponseDto<ProtocolSequenceTestItemDto>(new ProtocolSequenceTestItemDto(Guid.Empty));

                // The origin option is read from the theme, because the next test item is looked
                // up within that option.
                var optionOriginId = await _repositoryManager.ProtocolThemeRepository.GetOptionOriginIdAsync(themeId);
                if (optionOriginId == null)
                    throw new Exception("Протокол не найден или поврежден");

                var testItem = await _repositoryManager.SequenceTestItemRepository.GetSequenceTestItemAndGraphAsync(optionOriginId.Value, protocolAnswer.NextTestItemId.Value);
                if (testItem == null)
                    throw new Exception("Не найдено следующее задание в последовательности");


                // The new step is numbered from the client's value; e.g. after step 3 the next
                // stored step is 4.
                var currSequenceItem = new ProtocolSequenceItem(themeId, currentTestItemNum + 1, testItem.Name, testItem.TestItemType);
                var pCurrentTestItem = new ProtocolSequenceTestItemDto(currSequenceItem.Id, currSequenceItem.Name, currSequenceItem.TestItemType);
                foreach (var m in testItem.AnswerInGraphs)
                {
                    var protocolSequenceAnswer = new ProtocolSequenceAnswer(currSequenceItem.Id, m.Num, m.Name, m.Numeric, m.Prec, m.Ball, m.Operand, m.Message, m.NextTestItemId);
                    pCurrentTestItem.Answers.Add(new ProtocolSequenceAnswerDto(protocolSequenceAnswer.Id, protocolSequenceAnswer.Name, protocolSequenceAnswer.Numeric, protocolSequenceAnswer.Prec, protocolSequenceAnswer.Ball, protocolSequenceAnswer.Operand, protocolSequenceAnswer.Message, protocolSequenceAnswer.NextTestItemId));
                    currSequenceItem.SequenceAnswers.Add(protocolSequenceAnswer);
                }
                await _repositoryManager.ProtocolSequenceItemRepository.AddAsync(currSequenceItem);
                // The time comes from the value returned by UpdateProtocolLeftTime at the start of
                // this call.
                pCurrentTestItem.TestTime = GetTestTime(leftTime);
                return new EntityResponseDto<ProtocolSequenceTestItemDto>(pCurrentTestItem);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolTesting, OperationType.Read, DebugLevel.FATAL, "Сохранение ответов задания типа «Последовательность»", e);
                throw;
            }
        }
        /// <summary>
        /// Scores the given theme, saves the mark if it changed, and decides whether testing goes
        /// on. The response holds the next theme's id and type, or only the protocol id when
        /// testing stops or no next theme is returned.
        /// </summary>
        public async Task<EntityResponseDto<ProtocolThemeDto>> CalculateProtocolByThemeAsync(Guid protocolId, Guid themeId, bool isTimeOff, bool isEnd)
        {
            try
            {
                var protTestingRegulationInfo = await _repositoryManager.ProtocolRepository.GetProtocolTestingRegulationAsync(protocolId);
                var currentTask = await _repositoryManager.ProtocolThemeRepository.GetAsync(themeId);
                // R stays 0 when the theme is missing or its component type has no case below.
                var R = .0;
                if (currentTask != null)
                {
                    switch (currentTask.ComponentType)
                    {
                        case ComponentType.Theory:
                            // When the regulation has no Excellent value, 100 is used as the
                            // theory multiplier in point mode.
                            R = await CalcTestingByTheoryTaskMark(themeId, protTestingRegulationInfo.BoostFactor, protTestingRegulationInfo.NotFullAnswer, protTestingRegulationInfo.EvaluationType, protTestingRegulationInfo.Excellent ?? 100);
                            break;
                        case ComponentType.SequenceTask:
                            R = await CalcSequenceTaskMark(themeId, currentTask.AllowablePenalty ?? 0, currentTask.MaximumScore ?? 0, protTestingRegulationInfo.EvaluationType, protTestingRegulationInfo.SetMaxPoint);
                            break;
                        case ComponentType.Training:
                            R = await CalcTrainingTaskMark(themeId, currentTask.AllowablePenalty ?? 0, protTestingRegulationInfo.EvaluationType, protTestingRegulationInfo.SetMaxPoint);
                            break;
                        case ComponentType.CalculationTask:
                            R = await CalcProgrammableTaskMark(themeId, currentTask.AllowablePenalty ?? 0, protTestingRegulationInfo.EvaluationType, protTestingRegulationInfo.SetMaxPoint);
                            break;
                    }
                    // The write is skipped when the stored mark already equals the new one.
                    if (currentTask.Mark == null || currentTask.Mark != R)
                    {
                        currentTask.Mark = R;
                        await _repositoryManager.ProtocolThemeRepository.UpdateAsync(currentTask);
                    }
                }

                var moduleTestingResponse = new ProtocolThemeDto(protocolId);
                // Testing continues only when time is not up and the client did not request the
                // end, and at least one holds: point grading, no rule to stop after a failing
                // mark, or R at or above Satisfactorily. Example: percentage grading, stop-on-fail
                // on, Satisfactorily 60, R 55 ends testing.
                if ((protTestingRegulationInfo.EvaluationType == EvaluationSystem.PointSystem ||
                    !protTestingRegulationInfo.FinishIfUnsatisfactory || R >= protTestingRegulationInfo.Satisfactorily) &&
                    !isTimeOff && !isEnd)
                {
                    var nextThemeInfo = await _repositoryManager.ProtocolThemeRepository.GetNextThemeContentTypeAsync(protocolId);
                    if (nextThemeInfo != null)
                    {
                        moduleTestingResponse.Id = nextThemeInfo.Id;
                        moduleTestingResponse.ComponentType = nextThemeInfo.ComponentType;
                    }
                }
                else
                    await SetStartTestingDate(protocolId);
                return new EntityResponseDto<ProtocolThemeDto>(moduleTestingResponse);
            }
            catch (Exception e)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.ProtocolTesting, OperationType.Read, DebugLevel.FATAL, "Завершение контроля", e);
                throw;
            }
        }
        /// <summary>
        /// Grades every question of a theory theme and writes back each question's result code and
        /// points. D is 2 when no credit is given, 1 for a fully correct answer and 3 for partial
        /// credit.
        /// </summary>
        private async Task<double> CalcTestingByTheoryTaskMark(Guid themeId, bool boostFactor, bool notFullAnswer, EvaluationSystem evaluationSystem, double excellent)
        {
            try
            {
                var Q = _repositoryManager.ProtocolQuestionRepository.GetQuestionsInTheme(themeId);
                // An empty theme returns 0 before any division, so QQ is never zero below.
                if (Q.Count == 0)
                    return .0;
                double R = 0, QQ = 0, B;
                foreach (var m in Q)
                {
                    int D = 2, t = 0, st = 0;
                    // QQ is the maximum possible score: the question weight with boosting on,
                    // otherwise 1 per question.
                    QQ += boostFactor ? m.Weight : 1;
                    if (m.Answers.Count() != 0)
                    {
                        switch (m.QuestType)
                        {
                            case QuestionType.MultipleChoice:
                                // t counts the correct options and st sums the student's marks on
                                // them. Picking any wrong option (value 1) zeroes st and stops the
                                // loop, so the question earns nothing.
                                foreach (var i in m.Answers)
                                {
                                    var B1 = (int)(i.Answer ?? 0);
                                    if (i.Correct)
                                    {
                                        t++; st += B1;
                                    }
                                    else
                                    {
                                        if (B1 == 1) { st = 0; break; }
                                    }
                                }
                                break;
                            case QuestionType.SequenceDefinition:
                            case QuestionType.EstablishmentConformity:
                                // Every row counts toward t; a row scores when the student's value
                                // equals its Num. A missing answer becomes -1 and a missing Num
                                // becomes null, so neither can match.
                                foreach (var i in m.Answers)
                                {
                                    t++;
                                    var BBB = i.Num == null ? (double?)null : i.Num.Value;
                                    var B1 = i.Answer ?? -1;
                                    if (BBB == B1)
                                        st++;
                                }
                                break;
                            case QuestionType.NumericalAnswer:
                                // Only the first answer row is used. It is correct when the
                                // difference is within Prec, e.g. correct 10, Prec 0.5 and answer
                                // 10.4 gives 0.4, which passes.
                                var answer = m.Answers.ElementAt(0);
                                if (answer.Answer != null && answer.Numeric != null && answer.Prec != null)
                                {
                                    t = 1;
                                    var a = answer.Answer.Value;
                                    var b = answer.Numeric.Value;
                                    var cc = System.Math.Abs(a - b);
                                    var c = answer.Prec.Value;
                                    if (cc <= c)
                                    {
                                        st = 1;
                                    }
                                }
                                break;
                        }
                    }
                    B = 0;
                    // No credit when nothing was required or nothing was earned. A full match
                    // earns the whole question value; a partial match earns the fraction st/t only
                    // when notFullAnswer is set.
                    if (t != 0 && st != 0)
                    {
                        var bRes = boostFactor ? m.Weight : 1;
                        if (st == t) { D = 1; R += B = bRes; }
                        else
                        {
                            if (notFullAnswer) { D = 3; R += B = bRes * st / t; }
                        }
                    }
                    if (m.Correct != D || m.Ball != B)
                    {
                        m.Correct = D;
                        // The stored points are rounded to two decimals, half away from zero,
                        // while R keeps the unrounded value.
                        m.Ball = Math.Round(B, 2, MidpointRounding.AwayFromZero);
                    }
                }
                // The whole question list is sent for update, including questions whose values did
                // not change.
                await _repositoryManager.ProtocolQuestionRepository.UpdateAsync(Q);
                // Point grading multiplies the earned sum by excellent; otherwise it is a
                // percentage of QQ. Example: 4 unweighted questions, 3 fully correct, R 3, QQ 4
                // gives 75.
                return evaluationSystem == EvaluationSystem.PointSystem ? R * excellent : (100 * R / QQ);
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Grades a training task from the stored action log. The task passes only if the
        /// repository's pair has Key exactly 1 and Value below the allowable penalty; any other
        /// case scores 0.
        /// </summary>
        private async Task<double> CalcTrainingTaskMark(Guid themeId, double allowablePenalty, EvaluationSystem evalSystem, bool setMaxPoint)
        {
            try
            {
                // A non-positive limit means nothing can pass, and it also keeps M from being zero
                // in the percentage step.
                if (allowablePenalty <= 0)
                    return 0;

                var complectionInfo = await _repositoryManager.ProtocolTrainingRepository.GetLastActionInTaskAsync(themeId);
                if (complectionInfo.Value >= allowablePenalty || complectionInfo.Key != 1)
                    return 0;

                // The score is the unused part of the penalty limit. Example: limit 10 with Value
                // 3 gives 7 points, or 70 in percentage grading.
                double M = allowablePenalty, R = allowablePenalty - complectionInfo.Value;
                if (evalSystem != EvaluationSystem.PointSystem)
                {
                    R = 100.0 * R / M;
                    M = 100.0;
                }
                // With setMaxPoint, any passing attempt gets the full score, 10 or 100 in the
                // example above, however much penalty it used.
                if (setMaxPoint)
                {
                    R = M;
                }
                return R;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Grades a calculation task exactly as CalcTrainingTaskMark does, except that the
        /// Key/Value pair comes from the programmable-task repository.
        /// </summary>
        private async Task<double> CalcProgrammableTaskMark(Guid themeId, double allowablePenalty, EvaluationSystem evalSystem, bool setMaxPoint)
        {
            try
            {
                if (allowablePenalty <= 0)
                    return 0;

                var complectionInfo = await _repositoryManager.ProtocolProgrammableTaskRepository.GetLastActionInTaskAsync(themeId);
                // Value at or above the limit, or Key other than 1, gives 0; the caller still
                // stores this 0 as the mark.
                if (complectionInfo.Value >= allowablePenalty || complectionInfo.Key != 1)
                    return 0;

                double M = allowablePenalty, R = allowablePenalty - complectionInfo.Value;
                if (evalSystem != EvaluationSystem.PointSystem)
                {
                    R = 100.0 * R / M;
                    M = 100.0;
                }
                // setMaxPoint raises a passing score to M: the allowable penalty in point grading,
                // or 100 otherwise.
                if (setMaxPoint)
                {
                    R = M;
                }
                return R;
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
