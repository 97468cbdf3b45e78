/*
 * Builds the extended protocol report file for one testing session. It loads the protocol with its
 * themes and, when asked, enforces the ShowProtocol gate. A session that has a stored legacy file
 * returns that file instead. Otherwise the themes are grouped by name and component type and
 * mapped into a ProtocolDetailedDto tree of theme, module, question, script and sequence DTOs,
 * which the report generator turns into a file in the requested format and template. Any
 * exception, including the method's own not-found and forbidden errors, is written to the system
 * log as fatal and then rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;

namespace WE.Services;

internal sealed partial class TestingService : ITestingService
{
    /// <summary>
    /// printOnlyIncorrectAnswers filters the theory questions here and is also handed to the report
    /// generator. printDocName is used only by the generator. checkShowProtocolProrerty turns the
    /// ShowProtocol gate on, and format becomes both the generator's output format and the
    /// extension of the returned file.
    /// </summary>
    public async Task<FileDto> GetProtocolExtendedReportAsync(Guid id, bool printOnlyIncorrectAnswers,
        ushort printDocName, bool checkShowProtocolProrerty, string format, string template)
    {
        // The single try block covers every step, so the not-found and forbidden exceptions thrown
        // below also reach the logging catch before they propagate to the caller.
        try
        {
            var protocol = await _repositoryManager.ProtocolRepository.GetProtocolExtendedAsync(id);
            // A missing protocol is reported by throwing rather than by returning null, so callers
            // always receive either a file or an exception.
            if (protocol is null)
                throw new Exception("Запись не найдена");

            // The ShowProtocol restriction is applied only when the caller sets the check flag;
            // with the flag off, protocols hidden by that property are still exported.
            if (checkShowProtocolProrerty && protocol.ShowProtocol is false)
                throw new Exception("Экспорт протокола контроля запрещен.");

            // Sessions with a stored legacy file return that file as is, once the
            // ShowProtocol check above has passed.
            if (!string.IsNullOrEmpty(protocol.LegacyFileExtension))
            {
                // The legacy data is fetched by the same id with a synchronous repository call,
                // and a missing record produces the same not-found error as a missing protocol.
                var legacyFileData = _repositoryManager.ProtocolRepository.GetLegacyProtocolData(id);
                if (legacyFileData is null)
                    throw new Exception("Запись не найдена");
                // The extension comes from the stored legacy record, not from the format
                // parameter, and the report generator is not involved.
                return new FileDto("Протокол контроля", legacyFileData.Extension, legacyFileData.Data);
            }

            // The block counter runs across all groups, so the blocks are numbered 1, 2, 3 in the
            // order GroupBy yields them, which is the order of first appearance in
            // protocol.Themes.
            var protocolNum = 1;
            var protocolDetailedDto = new ProtocolDetailedDto(protocol.Id, protocol.Name, protocol.DateTesting,
                protocol.FilialName, protocol.DepartmentName, protocol.PostName, protocol.ControlType,
                protocol.EvaluationType, protocol.AssessmentType, protocol.Mark, protocol.Excellent, protocol.Good,
                protocol.Satisfactorily, protocol.TestTime, protocol.LeftTime, protocol.CourseLocation,
                protocol.ProgramName, protocol.Commission);
            //Блоки контроля
            foreach (var groupTheme in protocol.Themes.GroupBy(m => new { m.Name, m.ComponentType }))
            {
                // Themes with the same Name and ComponentType are merged into one block, and the
                // block mark is the plain average of their marks; for example, marks 80 and 60
                // give 140 / 2 = 70. A group is never empty, so Count() is never zero.
                var themeDetailedDto = new ThemeDetailedDto(protocol.Id, protocolNum++, protocol.EvaluationType,
                    protocol.AssessmentType,
                    groupTheme.Sum(m => m.Mark) / groupTheme.Count(), protocol.Excellent, protocol.Good,
                    protocol.Satisfactorily, groupTheme.Key.ComponentType);
                protocolDetailedDto.Themes.Add(themeDetailedDto);

                // Only the four listed component types fill in a name and content; a theme with
                // any other type is still added as a block, but without a name or detail.
                switch (groupTheme.Key.ComponentType)
                {
                    //Простые тестовые задания
                    case ComponentType.Theory:
                        // The counts are summed over every theme in the group and rely on the
                        // Correct codes: 1 is counted as correct, 2 as incorrect and 3 as not
                        // full.
                        var totalQuestions = groupTheme.Sum(m => m.Questions.Count);
                        var correctQuestions =
                            groupTheme.Sum(m => m.Questions.Count(x => x.Correct == 1));
                        var incorrectQuestions = groupTheme.Sum(m =>
                            m.Questions.Count(x => x.Correct == 2));
                        var notFullQuestions = groupTheme.Sum(m =>
                            m.Questions.Count(x => x.Correct == 3));
                        // When the protocol does not allow partial answers, they are folded into
                        // the incorrect count; for example, 2 incorrect and 1 partial become 3
                        // incorrect and 0 partial.
                        if (protocol.NotFullAnswer is false)
                        {
                            incorrectQuestions += notFullQuestions;
                            notFullQuestions = 0;
                        }

                        var totalBall = groupTheme.Sum(m => m.Questions.Sum(x => x.Ball));
                        // Under the point system the summed ball is multiplied by the Excellent
                        // threshold, or by 1 when it is null; for example, a ball of 7 with
                        // Excellent 10 gives 70.
                        if (protocol.EvaluationType == EvaluationSystem.PointSystem)
                            totalBall = totalBall * (protocol.Excellent ?? 1);

                        themeDetailedDto.Name = ControlComponents.TestTask.Description();
                        // Each theory group gets exactly one module, which is why the question
                        // loop below can safely address it as Modules[0].
                        themeDetailedDto.Modules.Add(new ModuleDetailedDto(groupTheme.Key.Name, totalQuestions,
                            correctQuestions,
                            incorrectQuestions, notFullQuestions, totalBall));

                        // The question number grows only for questions that are actually added, so
                        // numbering stays gap-free after the incorrect-only filter and the
                        // self-testing skip.
                        var questNum = 1;
                        foreach (var question in groupTheme.SelectMany(x => x.Questions).Where(x =>
                                     printOnlyIncorrectAnswers ? x.Correct != 1 : true))
                        {
                            //Если тип контроля - текущий, распечатать только вопросы с введенным ответом
                            if (protocol.ControlType == ControlType.SelfTesting)
                                if (question.Answers.Where(x => x.Answer.HasValue && x.Answer.Value > 0).Count() == 0)
                                    continue;
                            // The Correct code is copied onto the question DTO unchanged, so the
                            // report generator can mark the question's status itself.
                            var questionDetailedDto = new QuestionDetailedDto(questNum++, question.Name,
                                question.DocumentName, question.BookMark, question.Correct);
                            themeDetailedDto.Modules[0].Questions.Add(questionDetailedDto);

                            switch (question.QuestType)
                            {
                                // An answer counts as selected when its Answer value equals 1. For
                                // example, four options with two correct ones, where the user
                                // picks one correct and one wrong option, give a total of 4,
                                // selected 2, of which 1 correct.
                                case QuestionType.MultipleChoice:
                                    ushort totalAnswers = 0;
                                    ushort totalselectedAnswers = 0;
                                    ushort totalCorrectSelectedAnswers = 0;
                                    ushort totalCorrectAnswers = 0;

                                    foreach (var ans in question.Answers)
                                    {
                                        if (ans.Correct)
                                        {
                                            totalCorrectAnswers++;
                                            if (ans.Answer == 1)
                                            {
                                                totalCorrectSelectedAnswers++;
                                                totalselectedAnswers++;
                                            }
                                        }
                                        else
                                        {
                                            if (ans.Answer == 1)
                                                totalselectedAnswers++;
                                        }

                                        totalAnswers++;
                                    }

                                    questionDetailedDto.Label = $"Всего ответов - {totalAnswers}; " +
                                                                $"Выбрано - {totalselectedAnswers}; " +
                                                                $"Из них правильных - {totalCorrectSelectedAnswers}";

                                    var ansNum = 1;
                                    // Every option goes into AllAnswers, and the selected ones
                                    // also go into Answers. The same DTO instance is shared by
                                    // both lists, and correct options carry the marker prefix in
                                    // both.
                                    foreach (var ans in question.Answers)
                                    {
                                        var answerDetailedDto =
                                            new AnswerDetailedDto($"{ansNum++}. {(ans.Correct ? "(верно) " : "")}{ans.Name}");

                                        if (ans.Answer == 1)
                                            questionDetailedDto.Answers.Add(answerDetailedDto);

                                        questionDetailedDto.AllAnswers.Add(answerDetailedDto);
                                    }

                                    break;
                                case QuestionType.SequenceDefinition:
                                    questionDetailedDto.Label = question.Correct == 1
                                        ? "Последовательность установлена верно"
                                        : "Последовательность установлена неверно";
                                    foreach (var ans in question.Answers)
                                    {
                                        // A sequence item is marked correct when the position the
                                        // user gave equals its reference Num; an unanswered item
                                        // becomes -1. Answers lists the items by the user's
                                        // positions, while AllAnswers lists them in reference
                                        // order.
                                        var corrAns = ans.Num == (ans.Answer ?? -1) ? "(верно) " : "";
                                        questionDetailedDto.Answers.Add(
                                            new AnswerDetailedDto($"{ans.Answer ?? -1}. {corrAns}{ans.Name}"));

                                        questionDetailedDto.AllAnswers.Add(
                                            new AnswerDetailedDto($"{ans.Num}. {ans.Name}"));
                                    }

                                    break;
                                case QuestionType.EstablishmentConformity:
                                    questionDetailedDto.Label = question.Correct == 1
                                        ? "Соответствие установлено верно"
                                        : "Соответствие установлено неверно";
                                    foreach (var answer in question.Answers)
                                    {
                                        var corrAns = answer.Num == (answer.Answer ?? -1) ? "(верно) " : "";
                                        // The paired text is found through the answer whose Num
                                        // equals the user's chosen Answer; when nothing matches,
                                        // FirstOrDefault yields the default and the pair prints
                                        // with an empty right side.
                                        var conformity = question.Answers
                                            .Where(x => x.Num == answer.Answer).Select(x => x.Conformity)
                                            .FirstOrDefault();
                                        questionDetailedDto.Answers.Add(
                                            new AnswerDetailedDto($"{answer.Num}. {corrAns}{answer.Name} - {conformity}"));

                                        questionDetailedDto.AllAnswers.Add(
                                            new AnswerDetailedDto(
                                                $"{answer.Num}. {answer.Name} - {answer.Conformity}"));
                                    }

                                    break;
                                case QuestionType.NumericalAnswer:
                                    questionDetailedDto.Label = question.Correct == 1
                                        ? "Введенный ответ верен"
                                        : "Введенный ответ неверен";
                                    // Only the first answer row is used. If the question has none,
                                    // the null-conditional accesses print empty values instead of
                                    // throwing, and AllAnswers shows the expected Numeric with
                                    // Prec in parentheses.
                                    var ansTestInputString = question.Answers.FirstOrDefault();
                                    questionDetailedDto.Answers.Add(
                                        new AnswerDetailedDto($"{ansTestInputString?.Answer}"));

                                    questionDetailedDto.AllAnswers.Add(
                                        new AnswerDetailedDto($"{ansTestInputString?.Numeric} ({ansTestInputString?.Prec})"));
                                    break;
                            }
                        }

                        break;
                    //Работа в программной среде
                    case ComponentType.Training:
                        themeDetailedDto.Name = ControlComponents.Training.Description();
                        foreach (var theme in groupTheme)
                        {
                            // The training record with the highest ActionType decides the result:
                            // 0 means still in progress, 1 shows its CurrentFine, and any other
                            // value means interrupted. With no records at all, the result stays
                            // null.
                            var work = theme.Trainings.OrderByDescending(o => o.ActionType).Select(x =>
                                    new { PrimaryKey = x.ActionType, SecondaryKey = x.CurrentFine })
                                .FirstOrDefault();
                            string result = null;
                            if (work is not null)
                            {
                                if (work.PrimaryKey == 0)
                                {
                                    result = "в процессе решения";
                                }
                                else
                                {
                                    if (work.PrimaryKey == 1)
                                        result = work.SecondaryKey.ToString();
                                    else
                                        result = "решение прервано";
                                }
                            }

                            var scriptDetailedDto =
                                new ScriptDetailedDto(theme.Name, theme.AllowablePenalty, result);
                            themeDetailedDto.Scripts.Add(scriptDetailedDto);
                            // Each training record becomes one step, and its OperationPenalty is
                            // shown as an absolute value so that negative penalties print as
                            // positive numbers.
                            foreach (var script in theme.Trainings)
                            {
                                scriptDetailedDto.Steps.Add(new ScriptStepDetailedDto(script.Num, script.Name,
                                    Math.Abs(script.OperationPenalty)));
                            }
                        }

                        break;
                    //Последовательности
                    case ComponentType.SequenceTask:
                        themeDetailedDto.Name = ControlComponents.SequenceTask.Description();
                        foreach (var seqTheme in groupTheme)
                        {
                            // Each theme in the group becomes its own sequence entry, which
                            // carries the theme's allowable penalty and maximum score. Its
                            // TotalFine is accumulated from the answered items below.
                            var sequenceDetailedDto = new SequenceDetailedDto(seqTheme.Name, seqTheme.AllowablePenalty,
                                seqTheme.MaximumScore);

                            themeDetailedDto.Sequences.Add(sequenceDetailedDto);
                            foreach (var question in seqTheme.SequenceItems)
                            {
                                var seqQuestion = new SequenceQuestionDetailedDto(question.Num, question.Name);
                                sequenceDetailedDto.SequenceQuestions.Add(seqQuestion);

                                switch (question.TestItemType)
                                {
                                    case SequenceTestItemType.SingleChoice:
                                        var seqAnsNum = 1;
                                        foreach (var answer in question.Answers)
                                        {
                                            // A non-negative Ball is labelled as a score and a
                                            // negative one as a penalty, and both print their
                                            // absolute value; for example, a Ball of -3 prints as
                                            // a penalty of 3.
                                            var balStr = $"({(answer.Ball >= 0 ? "Балл: " : "Штраф: ")}{Math.Abs(answer.Ball)})";
                                            // Only answered options, those with a non-null Answer,
                                            // appear in SequenceAnswers and add to TotalFine. For
                                            // example, answered balls of -2, -3 and 4 raise
                                            // TotalFine by 5.
                                            if (answer.Answer is not null)
                                            {
                                                if (answer.Ball < 0)
                                                    sequenceDetailedDto.TotalFine += Math.Abs(answer.Ball);

                                                seqQuestion.SequenceAnswers.Add(new SequenceAnswerDetailedDto(
                                                        $"{seqAnsNum}. {answer.Name} {balStr}"));
                                            }

                                            // The counter is incremented only here, after the
                                            // answered-list entry has used the same value, so an
                                            // option carries the same number in both lists.
                                            seqQuestion.SequenceAllAnswers.Add(new SequenceAnswerDetailedDto(
                                                $"{seqAnsNum++}. {answer.Name} {balStr}"));
                                        }

                                        break;
                                    case SequenceTestItemType.NumericalAnswer:
                                        var seqLineAnsNum = 1;
                                        foreach (var answer in question.Answers)
                                        {
                                            var balStr = $"({(answer.Ball >= 0 ? "Балл: " : "Штраф: ")}{Math.Abs(answer.Ball)})";
                                            if (answer.Answer is not null)
                                            {
                                                if (answer.Ball < 0)
                                                    sequenceDetailedDto.TotalFine += Math.Abs(answer.Ball);

                                                // For numeric items the answered list shows the
                                                // value the user entered, and the full list shows
                                                // the expected comparison, built from the operand's
                                                // description followed by the Numeric value.
                                                seqQuestion.SequenceAnswers.Add(new SequenceAnswerDetailedDto(
                                                    $"{seqLineAnsNum}. {answer.Answer.Value} {balStr}"));
                                            }

                                            seqQuestion.SequenceAllAnswers.Add(new SequenceAnswerDetailedDto(
                                                $"{seqLineAnsNum++}. {answer.Operand.Description()} {answer.Numeric} {balStr}"));
                                        }

                                        break;
                                }
                            }
                        }

                        break;
                    //Работа с документацией
                    case ComponentType.CalculationTask:
                        themeDetailedDto.Name = ControlComponents.CalculationTask.Description();
                        foreach (var theme in groupTheme)
                        {
                            // Calculation tasks use the same rule as trainings, taking the record
                            // with the highest ActionType to choose between in progress, its
                            // current fine and interrupted, but their steps are listed without
                            // penalties.
                            var work = theme.ProgrammableTasks.OrderByDescending(o => o.ActionType).Select(x =>
                                    new { PrimaryKey = x.ActionType, SecondaryKey = x.CurrentFine })
                                .FirstOrDefault();
                            string result = null;
                            if (work is not null)
                            {
                                if (work.PrimaryKey == 0)
                                {
                                    result = "в процессе решения";
                                }
                                else
                                {
                                    if (work.PrimaryKey == 1)
                                        result = work.SecondaryKey.ToString();
                                    else
                                        result = "решение прервано";
                                }
                            }

                            var scriptDetailedDto = new ScriptDetailedDto(theme.Name, theme.AllowablePenalty, result);
                            themeDetailedDto.Scripts.Add(scriptDetailedDto);
                            foreach (var script in theme.ProgrammableTasks)
                            {
                                scriptDetailedDto.Steps.Add(new ScriptStepDetailedDto(script.Num, script.Name));
                            }
                        }
                        break;
                }
            }

            // The generator receives the finished DTO tree along with the print flags, the format
            // and the template; printOnlyIncorrectAnswers has already filtered the theory
            // questions at this point.
            var file = _reportGenerator.BuildProtocolExtendedReport(protocolDetailedDto, printOnlyIncorrectAnswers,
                printDocName, format, template);
            // The caller's format string is used as the file extension, paired with the same fixed
            // display name that the legacy branch uses.
            return new FileDto("Протокол контроля", format, file);
        }
        catch (Exception ex)
        {
            // The failure is logged as a fatal read error in the web service subsystem, and the
            // bare throw then rethrows the same exception with its stack trace intact.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.WebService, OperationType.Read,
                DebugLevel.FATAL, "Экспорт протокола контроля", ex);
            throw;
        }
    }
}
