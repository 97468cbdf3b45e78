/*
 * Builds the themes and questions of a testing protocol from a course's documents, trainings,
 * programmable tasks, sequence tasks and attestation tickets, plus two selection helpers. Each
 * Generate method reads its component data through _repositoryManager, picks items either by a
 * fixed count or by a percentage of total weight (course.IncludeInControlType and
 * IncludeInControlValue), and appends ProtocolTheme entries to the protocol passed in. The
 * protocol is changed in place and nothing is returned. GenerateTest picks component ids by a 30%
 * weight limit. GetRandomQuestions copies questions up to a weight limit under a shared group id.
 */
using WE.Domain.Core.QueryModels;

namespace WE.Services;

// Left out of the build (moved unchanged from TestingService.cs): the first commit's bodies of
// GenerateDocumentTest, GenerateTrainingTest, GenerateProgrammableTaskTest, GenerateSequenceTaskTest
// and GenerateAttestationProtocol, with their helpers GenerateTest<T> and GetRandomQuestions. They
// are written for a course model that exists nowhere in this system (CourseDocumentRepository,
// AttestationTestRepository, QmCourseTestInfo, IncludeInControlType, QmQuestion.Descendants).
// TestingService.cs builds these members on this system's module components and tickets, selecting
// through GenerateTest in TestingService.TheoryAndProgrammableTesting.cs.
internal sealed partial class TestingService : ITestingService
{
    /// <summary>
    /// Collects questions from every course document into one list and puts them all under a single
    /// document theme. The number taken depends on IncludeInControlType: Count uses the value as a
    /// limit, Percent scales it against the question total, and any other type takes every question
    /// of each document.
    /// </summary>
    private void GenerateDocumentTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmCourseDocumentTest> docs = _repositoryManager.CourseDocumentRepository.GetCourseDocumentTestData(course.Id);
        // dlimit is the overall cap for the Count case. For Percent it is also computed but not
        // read afterwards; the per-document count then comes from ResCounter instead.
        int dlimit;
        switch (course.IncludeInControlType)
        {
            case IncludeInControlType.Count:
                dlimit = (int)course.IncludeInControlValue;
                break;
            case IncludeInControlType.Percent:
                double dcount = docs.Select(x => x.Questions.Count).Sum();
                // The percentage becomes a fraction and the product is truncated by the int cast,
                // so 40 questions at 25 give 10, and 9 questions at 50 give 4, not 5.
                dlimit = (int)(dcount * (course.IncludeInControlValue / 100));
                break;
            default:
                dlimit = 0;
                break;
        }

        List<QmQuestion> dquestions = new();
        int groupId = 1;
        foreach (QmCourseDocumentTest comp in docs)
        {
            int count = 0;
            switch (course.IncludeInControlType)
            {
                case IncludeInControlType.Count:
                    // A document gets the full count only while the questions gathered so far are
                    // at or under the cap. With a cap of 5, a later document is skipped once 6 or
                    // more questions are collected, but one that starts at exactly 5 still adds up
                    // to its count.
                    if (dquestions.Count <= dlimit)
                        count = (int)course.IncludeInControlValue;

                    break;
                case IncludeInControlType.Percent:
                    count = ResCounter(course.IncludeInControlValue, comp.Questions.Count);
                    break;
                default:
                    count = comp.Questions.Count;
                    break;
            }

            // groupId is passed by ref, so GetRandomQuestions can advance it and the next
            // document's questions get a different group. It is advanced only on that method's
            // weighted path.
            dquestions.AddRange(GetRandomQuestions(comp.Questions, count, ref groupId));
        }

        // With no questions selected, no document theme is added at all.
        if (dquestions.Count > 0)
        {
            int num = 1;
            // The new theme is read back as ProtocolThemes[0] below, so the questions land on it
            // only when the protocol had no themes before this call.
            protocol.ProtocolThemes.Add(new ProtocolTheme(protocol.Id, 1, "Информация по учебному курсу", ComponentType.Document));
            foreach (QmQuestion question in dquestions)
            {
                // Each question and its answers are copied into protocol records, numbered from 1
                // in the order collected. Each answer is tied to its question through
                // prewQuestion.Id.
                ProtocolQuestion prewQuestion = new(protocol.ProtocolThemes[0].Id, num++, question.Name, question.QuestType, question.DocumentId, question.DocumentName, question.BookMark, question.FileData, question.Extension, question.ShowHint, question.Weight);
                foreach (QmAnswer answer in question.Answers)
                {
                    prewQuestion.Answers.Add(new ProtocolAnswer(prewQuestion.Id, answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec));
                }

                protocol.ProtocolThemes[0].Questions.Add(prewQuestion);
            }
        }
    }

    /// <summary>
    /// Adds one theme per chosen training variant. Count picks up to IncludeInControlValue random
    /// variants per training and then tops up from the general option list. Percent picks variants
    /// until their weight reaches the percentage of each training's total, then tops up toward the
    /// course-wide limit. Other types add nothing.
    /// </summary>
    private void GenerateTrainingTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmCourseTrainingTest> trainings = _repositoryManager.CourseTrainingRepository.GetCourseTrainingTestData(course.Id);
        // Tuple slots: name, variant number, minimum score, allowable penalty, id, include-all
        // flag, attempt count and completion rating. Item5, the id, is what the top-up loops
        // compare to avoid taking a variant twice.
        List<(string, int, int, double, Guid, bool?, int, double)> testsInfo = new();

        var count = 0;
        int groupId = 1;
        switch (course.IncludeInControlType)
        {
            case IncludeInControlType.Count:
                foreach (var training in trainings)
                {
                    // groupId increments per training, so each training's options are fetched
                    // under its own group number.
                    LinkedList<QmTraining> links = _repositoryManager.TrainingRepository.GetTrainingOptions(new Guid[] { training.Id }, groupId++);
                    for (int i = 0; i < course.IncludeInControlValue; i++)
                    {
                        QmTraining? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            // The pick is looked up again by Id so that this exact list element is
                            // recorded and then removed. Removing it keeps a variant from being
                            // drawn twice for the same training.
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                testsInfo.Add((theme.TrainingName, theme.Num, theme.MinScore, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll, theme.AttemptCount, theme.CompletionRating));
                                links.Remove(theme);
                                // count is overwritten with i + 1 rather than summed. After the
                                // loop it holds the picks made for the last training only. With a
                                // value of 3 and a last training that has two options, count ends
                                // at 2, so the loop below pulls one more.
                                count = i + 1;
                            }
                        }
                    }
                }
                while (count < course.IncludeInControlValue)
                {
                    // Takes the first option from the general list whose id is not already chosen.
                    // It stops as soon as none is left, so the total can stay below the requested
                    // count.
                    QmTraining? link = _repositoryManager.TrainingRepository.GetTrainingOption().FirstOrDefault(x => !testsInfo.Any(t => t.Item5 == x.Id));
                    if (link != null)
                    {
                        testsInfo.Add((link.TrainingName, link.Num, link.MinScore, link.AllowablePenalty, link.Id, link.IncludeInControlAll, link.AttemptCount, link.CompletionRating));
                        count++;
                    }
                    else
                        break;
                }
                break;
            case IncludeInControlType.Percent:
                // The course-wide limit is based on the weights in each training's Options. The
                // per-training limit below is based instead on the weights of the fetched links.
                var tcount = trainings.Sum(x => x.Options.Select(y => y.Weight).Sum());
                var tlimit = (int)(tcount * (course.IncludeInControlValue / 100));
                double weight = 0;
                foreach (QmCourseTrainingTest training in trainings)
                {
                    LinkedList<QmTraining> links = _repositoryManager.TrainingRepository.GetTrainingOptions(new Guid[] { training.Id }, groupId++);
                    var trainingCount = links.Sum(x => x.Weight);
                    // A training whose options weigh 10 in total, at 50%, gets a limit of 5.
                    // Random picks are added until their weight reaches 5 or the options run out.
                    // A single pick can overshoot the limit, for example an option of weight 8.
                    var trainingLimit = (int)(trainingCount * (course.IncludeInControlValue / 100));
                    double trainingWeight = 0;
                    while (trainingWeight < trainingLimit && links.Count > 0)
                    {
                        QmTraining? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                testsInfo.Add((theme.TrainingName, theme.Num, theme.MinScore, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll, theme.AttemptCount, theme.CompletionRating));
                                trainingWeight += theme.Weight;
                                links.Remove(theme);
                                count = count + 1;
                            }
                        }
                    }
                    weight += trainingWeight;
                }
                // Tops up across all trainings until the accumulated weight reaches the
                // course-wide limit, or no unchosen option remains.
                while (weight < tlimit)
                {
                    QmTraining? theme = _repositoryManager.TrainingRepository.GetTrainingOption().FirstOrDefault(x => !testsInfo.Any(t => t.Item5 == x.Id));
                    if (theme != null)
                    {
                        testsInfo.Add((theme.TrainingName, theme.Num, theme.MinScore, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll, theme.AttemptCount, theme.CompletionRating));
                        weight += theme.Weight;
                    }
                    else
                        break;
                }
                break;
            default:
                break;
        }
        // Themes are numbered in selection order. Unlike the task methods below, the list is not
        // sorted by variant number first.
        if (testsInfo.Count > 0)
        {
            int num = 1;
            foreach (var info in testsInfo)
            {
                // The title joins the training name and its variant number. The theme also carries
                // the penalty, the completion rating and the training option id.
                protocol.ProtocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.Item1}. Вариант №{info.Item2}", ComponentType.Training, info.Item4, info.Item8, info.Item5));
            }
        }
    }

    /// <summary>
    /// Selects programmable task variants with the same Count and Percent rules as
    /// GenerateTrainingTest, keeping QmProgrammableTask copies instead of tuples. It then adds one
    /// theme per variant, ordered by variant number.
    /// </summary>
    private void GenerateProgrammableTaskTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmCourseProgrammableTaskTest> tasks = _repositoryManager.CourseProgrammableTaskRepository.GetCourseProgrammableTaskTestData(course.Id);
        List<QmProgrammableTask> optionsInfo = new();

        var count = 0;
        int groupId = 1;
        switch (course.IncludeInControlType)
        {
            case IncludeInControlType.Count:
                foreach (var task in tasks)
                {
                    // Each task's options come under its own groupId. As with trainings, count
                    // ends as the picks for the last task, and the top-up loop compares ids
                    // against optionsInfo.
                    LinkedList<QmProgrammableTask> links = _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskOptions(new Guid[] { task.Id }, groupId++);
                    for (int i = 0; i < course.IncludeInControlValue; i++)
                    {
                        QmProgrammableTask? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                optionsInfo.Add(new QmProgrammableTask(theme.ProgrammableTaskName, theme.Num, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll));
                                links.Remove(theme);
                                count = i + 1;
                            }
                        }
                    }
                }
                while (count < course.IncludeInControlValue)
                {
                    QmProgrammableTask? link = _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskOption().FirstOrDefault(x => !optionsInfo.Any(t => t.Id == x.Id));
                    if (link != null)
                    {
                        optionsInfo.Add(new QmProgrammableTask(link.ProgrammableTaskName, link.Num, link.AllowablePenalty, link.Id, link.IncludeInControlAll));
                        count++;
                    }
                    else
                        break;
                }
                break;
            case IncludeInControlType.Percent:
                var ocount = tasks.Sum(x => x.Options.Select(y => y.Weight).Sum());
                // olimit uses the weights of each task's Options. The per-task limit uses the
                // weights of the fetched links, and the int cast truncates both.
                var olimit = (int)(ocount * (course.IncludeInControlValue / 100));
                double weight = 0;
                foreach (QmCourseProgrammableTaskTest task in tasks)
                {
                    LinkedList<QmProgrammableTask> links = _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskOptions(new Guid[] { task.Id }, groupId++);
                    var taskCount = links.Sum(x => x.Weight);
                    var taskLimit = (int)(taskCount * (course.IncludeInControlValue / 100));
                    double taskWeight = 0;
                    while (taskWeight < taskLimit && links.Count > 0)
                    {
                        QmProgrammableTask? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                optionsInfo.Add(new QmProgrammableTask(theme.ProgrammableTaskName, theme.Num, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll));
                                taskWeight += theme.Weight;
                                links.Remove(theme);
                                count = count + 1;
                            }
                        }
                    }
                    weight += taskWeight;
                }
                // The top-up adds the first unchosen option and its weight until olimit is
                // reached, or stops when none is left.
                while (weight < olimit)
                {
                    QmProgrammableTask? theme = _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskOption().FirstOrDefault(x => !optionsInfo.Any(t => t.Id == x.Id));
                    if (theme != null)
                    {
                        optionsInfo.Add(new QmProgrammableTask(theme.ProgrammableTaskName, theme.Num, theme.AllowablePenalty, theme.Id, theme.IncludeInControlAll));
                        weight += theme.Weight;
                    }
                    else
                        break;
                }
                break;
            default:
                break;
        }
        if (optionsInfo.Count > 0)
        {
            // Sorting by variant number makes theme numbering follow the variants, not the random
            // order in which they were drawn.
            optionsInfo = optionsInfo.OrderBy(o => o.Num).ToList();
            int num = 1;
            foreach (var info in optionsInfo)
            {
                // Programmable task themes pass null in the slot where training themes pass a
                // completion rating and sequence themes pass a maximum score.
                protocol.ProtocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.ProgrammableTaskName}. Вариант №{info.Num}", ComponentType.ProgrammableTask, info.AllowablePenalty, null, info.Id));
            }
        }
    }
    /// <summary>
    /// Same selection as GenerateProgrammableTaskTest, applied to sequence tasks. Each copied
    /// variant also keeps its MaximumScore, which is passed on to its theme.
    /// </summary>
    private void GenerateSequenceTaskTest(Protocol protocol, QmCourseTestingData course)
    {
        IReadOnlyList<QmCourseSequenceTaskTest> tasks = _repositoryManager.CourseSequenceTaskRepository.GetCourseSequenceTaskTestData(course.Id);
        List<QmSequenceTask> optionsInfo = new();


        var count = 0;
        int groupId = 1;
        switch (course.IncludeInControlType)
        {
            case IncludeInControlType.Count:
                foreach (var task in tasks)
                {
                    LinkedList<QmSequenceTask> links = _repositoryManager.SequenceTaskRepository.GetSequenceTaskOptions(new Guid[] { task.Id }, groupId++);
                    for (int i = 0; i < course.IncludeInControlValue; i++)
                    {
                        QmSequenceTask? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                optionsInfo.Add(new QmSequenceTask(theme.SequenceTaskName, theme.Num, theme.AllowablePenalty, theme.MaximumScore, theme.Id, theme.IncludeInControlAll));
                                links.Remove(theme);
                                count = i + 1;
                            }
                        }
                    }
                }
                while (count < course.IncludeInControlValue)
                {
                    QmSequenceTask? link = _repositoryManager.SequenceTaskRepository.GetSequenceTaskOption().FirstOrDefault(x => !optionsInfo.Any(t => t.Id == x.Id));
                    if (link != null)
                    {
                        optionsInfo.Add(new QmSequenceTask(link.SequenceTaskName, link.Num, link.AllowablePenalty, link.MaximumScore, link.Id, link.IncludeInControlAll));
                        count++;
                    }
                    else
                        break;
                }
                break;
            case IncludeInControlType.Percent:
                var tcount = tasks.Sum(x => x.Options.Select(y => y.Weight).Sum());
                // A total option weight of 20 at 30% gives a limit of 6. The outer top-up keeps
                // adding unchosen options until the accumulated weight reaches 6.
                var tlimit = (int)(tcount * (course.IncludeInControlValue / 100));
                double weight = 0;
                foreach (QmCourseSequenceTaskTest task in tasks)
                {
                    LinkedList<QmSequenceTask> links = _repositoryManager.SequenceTaskRepository.GetSequenceTaskOptions(new Guid[] { task.Id }, groupId++);
                    var taskCount = links.Sum(x => x.Weight);
                    var taskLimit = (int)(taskCount * (course.IncludeInControlValue / 100));
                    double taskWeight = 0;
                    while (taskWeight < taskLimit && links.Count > 0)
                    {
                        QmSequenceTask? rand = GetRandomElement(links);
                        if (rand != null)
                        {
                            var theme = links.Where(x => x.Id == rand.Id).FirstOrDefault();

                            if (theme != null)
                            {
                                optionsInfo.Add(new QmSequenceTask(theme.SequenceTaskName, theme.Num, theme.AllowablePenalty, theme.MaximumScore, theme.Id, theme.IncludeInControlAll));
                                taskWeight += theme.Weight;
                                links.Remove(theme);
                                count = count + 1;
                            }
                        }
                    }
                    weight += taskWeight;
                }
                while (weight < tlimit)
                {
                    QmSequenceTask? theme = _repositoryManager.SequenceTaskRepository.GetSequenceTaskOption().FirstOrDefault(x => !optionsInfo.Any(t => t.Id == x.Id));
                    if (theme != null)
                    {
                        optionsInfo.Add(new QmSequenceTask(theme.SequenceTaskName, theme.Num, theme.AllowablePenalty, theme.MaximumScore, theme.Id, theme.IncludeInControlAll));
                        weight += theme.Weight;
                    }
                    else
                        break;
                }
                break;
            default:
                break;
        }
        if (optionsInfo.Count > 0)
        {
            // The variants are ordered by number before the themes are numbered from 1, as for
            // programmable tasks.
            optionsInfo = optionsInfo.OrderBy(o => o.Num).ToList();
            int num = 1;
            foreach (var info in optionsInfo)
            {
                protocol.ProtocolThemes.Add(new ProtocolTheme(protocol.Id, num++, $"{info.SequenceTaskName}. Вариант №{info.Num}", ComponentType.SequenceTask, info.AllowablePenalty, info.MaximumScore, info.Id));
            }
        }
    }

    /// <summary>
    /// Builds a ticket-based attestation. It first appends the course's attestation themes. Then,
    /// for each of course.TicketCount tickets, it shuffles the theme list and attaches one
    /// component per theme. Finally it sets each document theme's weight from its first-ticket
    /// questions.
    /// </summary>
    private void GenerateAttestationProtocol(Protocol protocol, QmCourseTestingData course)
    {
        // The cast requires the repository to return an actual List. Any other IReadOnlyList
        // implementation throws InvalidCastException here.
        List<QmCourseAttestationTest> themesInfo = (List<QmCourseAttestationTest>)_repositoryManager.AttestationTestRepository.GetAttestationTestData(course.Id);
        int count = 1;
        // count is passed by ref, so the themes created in the loop are numbered from whatever
        // value it holds after this call.
        protocol.ProtocolThemes.AddRange(_repositoryManager.AttestationTestRepository.GetAttestationThemes(new Guid[] { course.Id }, ref count));
        Random rand = new();

        // Tickets are numbered i + 1. That number becomes both the question number and
        // themeInfo.Num, which lets the final loop find the first ticket's questions.
        for (int i = 0; i < course.TicketCount; i++)
        {
            // Each ticket reshuffles the themes with a fresh random key per element, so the order
            // of themes differs from ticket to ticket.
            themesInfo = themesInfo.OrderBy(x => rand.Next()).ToList();
            foreach (QmCourseAttestationTest themeInfo in themesInfo)
            {
                // A plain theme is added only when no existing theme carries this Id. This check
                // runs on every ticket, not just the first.
                if (protocol.ProtocolThemes.Where(x => x.Id == themeInfo.Id).Count() == 0)
                {
                    protocol.ProtocolThemes.Add(new ProtocolTheme(protocol.Id, count++, themeInfo.Name));
                }

                switch (themeInfo.ComponentType)
                {
                    case ComponentType.Document:
                        // One random question is drawn from the theme's document questions and
                        // copied with its answers. If no question is returned, Component is left
                        // unchanged.
                        QmQuestion? question = GetRandomElement(_repositoryManager.QuestionRepository.GetQuestions(new Guid[] { themeInfo.Id }, 0));
                        if (question != null)
                        {
                            ProtocolQuestion prewQuestion = new ProtocolQuestion(themeInfo.Id, i + 1, question.Name, question.QuestType, question.DocumentId, question.DocumentName, question.BookMark, question.FileData, question.Extension, question.ShowHint, question.Weight);
                            foreach (QmAnswer answer in question.Answers)
                            {
                                prewQuestion.Answers.Add(new ProtocolAnswer(prewQuestion.Id, answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec));
                            }

                            // themeInfo objects are reused across tickets. If a later lookup finds
                            // nothing, Component still holds what an earlier ticket set.
                            themeInfo.Component = prewQuestion;
                        }
                        break;
                    case ComponentType.Training:
                        QmTraining? theme = _repositoryManager.TrainingRepository.GetTrainingOption(new Guid[] { themeInfo.Id }).FirstOrDefault();
                        if (theme != null)
                        {
                            themeInfo.Component = new QmTraining(theme.TrainingName, theme.Num, theme.AllowablePenalty, theme.Id);
                        }
                        break;
                    case ComponentType.ProgrammableTask:
                        QmProgrammableTask? programmableTask = _repositoryManager.ProgrammableTaskRepository.GetProgrammableTaskOption(new Guid[] { themeInfo.Id }).FirstOrDefault();
                        if (programmableTask != null)
                        {
                            themeInfo.Component = new QmProgrammableTask(programmableTask.ProgrammableTaskName, programmableTask.Num, programmableTask.AllowablePenalty, programmableTask.Id);
                        }
                        break;
                    case ComponentType.SequenceTask:
                        QmSequenceTask? sequenceTask = _repositoryManager.SequenceTaskRepository.GetSequenceTaskOption(new Guid[] { themeInfo.Id }).FirstOrDefault();
                        if (sequenceTask != null)
                        {
                            themeInfo.Component = new QmSequenceTask(sequenceTask.SequenceTaskName, sequenceTask.Num, sequenceTask.AllowablePenalty, sequenceTask.MaximumScore, sequenceTask.Id);
                        }
                        break;
                }
                // Num and Component are set on the shared themeInfo before ProtocolTheme.Create
                // reads them. Each ticket therefore appends a new theme per attestation theme.
                themeInfo.Num = i + 1;
                protocol.ProtocolThemes.Add(ProtocolTheme.Create(protocol.Id, themeInfo));
            }
        }
        // Only themes of type Document get a weight, and only if they hold questions numbered 1.
        foreach (var theme in protocol.ProtocolThemes.Where(x => x.ComponentType == ComponentType.Document))
        {
            int qcount = theme.Questions.Where(x => x.Num == 1).Count();
            if (qcount > 0)
            {
                // The weight is the average of the first-ticket question weights. Questions
                // weighing 2 and 4 give 3.
                theme.Weight = theme.Questions.Where(x => x.Num == 1).Sum(x => x.Weight) / qcount;
            }
        }
    }

    #region Auxilary methods
    /// <summary>
    /// Returns the ids of the components chosen for a test. The type of the first element selects
    /// the branch. Components are shuffled and taken until their summed weight reaches 30% of the
    /// total; forced components are added regardless. An empty sequence, or a first element of
    /// neither type, returns an empty list.
    /// </summary>
    private List<Guid> GenerateTest<T>(bool? includeInControlAll, IEnumerable<T> components) where T : QmModuleComponent
    {
        List<Guid> result = new List<Guid>();
        // The seed is the current millisecond, 0 to 999, so calls within the same millisecond
        // value shuffle alike.
        Random rand = new Random(DateTime.Now.Millisecond);
        int count = 0;
        // The switch matches on the runtime type of the first element only. Every element is then
        // cast to that type, so a mixed sequence would fail the cast.
        switch (components.FirstOrDefault())
        {
            case QmModuleComponentExtended:
                var lcomps = components.Select(x => (QmModuleComponentExtended)(x as QmModuleComponentExtended)!).OrderBy(x => rand.Next()).ToList();
                var qcount = lcomps.Select(x => x.Weight).Sum();
                // Weights of 10, 20, 30 and 40 total 100 and give a limit of 30. In the shuffled
                // order 20, 10, 40, 30: the first is taken (running 20), 10 is taken (30), and the
                // rest are skipped unless flagged.
                var qlimit = (int)(qcount * 0.30);
                // The outer loop repeats until something is chosen. It also retries whenever the
                // include-all demand below discards an incomplete result.
                while (result.Count == 0)
                {
                    foreach (var comp in lcomps)
                    {
                        // Skips components whose id is already in the result, so a repeat pass
                        // does not add duplicates.
                        if (result.Count(x => x == comp.Id) > 0)
                        {
                            continue;
                        }

                        // The first component, components flagged IncludeInControlAll, and every
                        // component when the module demands all, are always taken, whatever the
                        // accumulated weight. Others are taken only while the running weight is
                        // still below the limit.
                        if (result.Count == 0 || count < qlimit || comp.IncludeInControlAll == true || includeInControlAll == true)
                        {
                            result.Add(comp.Id);
                            // The running weight is recomputed from scratch over all chosen ids,
                            // each looked up again in the shuffled list.
                            count = result.Select(x => lcomps.Where(y => y.Id == x).Select(y => y.Weight).FirstOrDefault()).Sum();
                        }
                    }
                    // When the module demands all components, anything short of the full count is
                    // thrown away and the selection starts over.
                    if (includeInControlAll == true && result.Count != components.Count())
                    {
                        result = new List<Guid>();
                    }
                }
                break;
            // Same selection applied to course test info: a 30% weight limit, forced entries, and
            // a retry when include-all is demanded.
            case QmCourseTestInfo:
                var ccomps = components.Select(x => (QmCourseTestInfo)(x as QmCourseTestInfo)!).OrderBy(x => rand.Next()).ToList();
                count = 0;
                var ccount = ccomps.Select(x => x.Weight).Sum();
                var limit = (int)(ccount * 0.30);
                while (result.Count == 0)
                {
                    foreach (var comp in ccomps)
                    {
                        if (result.Count(x => x == comp.Id) > 0)
                        {
                            continue;
                        }
                        if (result.Count == 0 || count < limit || comp.IncludeInControlAll == true || includeInControlAll == true)
                        {
                            result.Add(comp.Id);
                            count = result.Select(x => ccomps.Where(y => y.Id == x).Select(y => y.Weight).FirstOrDefault()).Sum();
                        }
                    }
                    if (includeInControlAll == true && result.Count != components.Count())
                    {
                        result = new List<Guid>();
                    }
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns copies of questions under the current groupId, taking weight up to limit, then
    /// advances groupId. If the whole set weighs 10 or less, the original questions are returned as
    /// they are: uncopied, limit ignored, and groupId not advanced.
    /// </summary>
    private List<QmQuestion> GetRandomQuestions(IEnumerable<QmQuestion> themes, int limit, ref int groupId)
    {
        // Weights are truncated to int before summing. Weights 2.5, 2.5 and 2.5 count as 6.
        int count = themes.Sum(x => (int)x.Weight);
        if (count <= 10)
        {
            return themes.ToList();
        }
        else
        {
            List<QmQuestion> randomThemes = new();
            int currCount = 0;
            // One pass: it has no random step, so a pass that takes nothing (a limit of 0 and no
            // flagged question) would take nothing again.
            if (randomThemes.Count == 0)
            {
                foreach (QmQuestion theme in themes)
                {
                    if (theme.IncludeInControlAll == true)
                    {
                        // A flagged question is copied whole with the current groupId. The break
                        // then ends the pass over themes.
                        randomThemes.Add(new QmQuestion(theme.Name, theme.QuestType, theme.SingularText, theme.DocumentId, theme.DocumentName, theme.BookMark, groupId, theme.Weight, theme.FileData, theme.Extension, theme.IncludeInControlAll, theme.ShowHint, theme.Answers, theme.Id));
                        currCount += (int)theme.Weight;
                        break;
                    }
                    else
                    {
                        // For unflagged questions, their descendants are copied instead, each
                        // stamped with the same groupId.
                        foreach (QmQuestion tt in theme.Descendants)
                        {
                            // The check comes before adding, so the last descendant can overshoot.
                            // With limit 5 and weights 3 and 3, both are taken and currCount ends
                            // at 6.
                            if (currCount < limit)
                            {
                                randomThemes.Add(new QmQuestion(tt.Name, tt.QuestType, tt.SingularText, tt.DocumentId, tt.DocumentName, tt.BookMark, groupId, tt.Weight, tt.FileData, tt.Extension, tt.IncludeInControlAll, tt.ShowHint, tt.Answers, tt.Id));
                                currCount += (int)tt.Weight;
                            }

                        }
                    }
                }
            }
            // Advancing groupId here makes the next caller's questions form a new group.
            groupId++;
            return randomThemes;
        }
    }
    #endregion
}
