using WE.Domain.Core.QueryModels;

namespace WE.Services;

// Left out of the build: selection helpers written for a course model with question weights and
// descendants (QmCourseTestInfo, QmQuestion.Descendants) that exists nowhere in this system. This
// system selects test items through GenerateTest in TestingService.2.cs.
internal sealed partial class TestingService
{
    #region Auxilary methods
    private List<Guid> GenerateTest<T>(bool? includeInControlAll, IEnumerable<T> components) where T : QmModuleComponent
    {
        List<Guid> result = new List<Guid>();
        // The seed is the current millisecond, so it takes only 1000 values, and two calls within
        // the same millisecond produce the same shuffle order.
        Random rand = new Random(DateTime.Now.Millisecond);
        int count = 0;
        // The branch is chosen by the runtime type of the first element only. An empty sequence,
        // or a first element of any other type, matches no case, so an empty list is returned.
        switch (components.FirstOrDefault())
        {
            case QmModuleComponentExtended:
                var lcomps = components.Select(x => (QmModuleComponentExtended)(x as QmModuleComponentExtended)!).OrderBy(x => rand.Next()).ToList();
                var qcount = lcomps.Select(x => x.Weight).Sum();
                // The selection stops once the accumulated weight reaches 30% of the total,
                // truncated. For example, weights 3, 4, 5 and 8 sum to 20, giving a limit of 6.
                var qlimit = (int)(qcount * 0.30);
                // The loop repeats until at least one id has been chosen.
                while (result.Count == 0)
                {
                    foreach (var comp in lcomps)
                    {
                        // An id already in the result is skipped, so an id appears at most once
                        // per pass.
                        if (result.Count(x => x == comp.Id) > 0)
                        {
                            continue;
                        }

                        // Components flagged IncludeInControlAll are always taken, whatever the
                        // accumulated weight. Others are taken only while the running weight is
                        // still below the limit.
                        if (count < qlimit || comp.IncludeInControlAll == true)
                        {
                            result.Add(comp.Id);
                            // The running weight is recomputed from every id picked so far, so it
                            // always equals the total weight of the current result.
                            count = result.Select(x => lcomps.Where(y => y.Id == x).Select(y => y.Weight).FirstOrDefault()).Sum();
                        }
                    }
                    // When the module demands all components, a partial pick is discarded and the
                    // loop reshuffles nothing but retries with the same order.
                    if (includeInControlAll == true && result.Count != components.Count())
                    {
                        result = new List<Guid>();
                    }
                }
                break;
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
                        if (count < limit || comp.IncludeInControlAll == true)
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

    private List<QmQuestion> GetRandomQuestions(IEnumerable<QmQuestion> themes, int limit, ref int groupId)
    {
        // The total is summed from weights truncated to int. For example, weights 2.5 and 3.9
        // count as 2 + 3 = 5.
        int count = themes.Sum(x => (int)x.Weight);
        // Small pools with a total weight of 10 or less are returned whole. They are returned as
        // the original objects, not regrouped copies, and groupId is left unchanged.
        if (count <= 10)
        {
            return themes.ToList();
        }
        else
        {
            List<QmQuestion> randomThemes = new();
            int currCount = 0;
            while (randomThemes.Count == 0)
            {
                foreach (QmQuestion theme in themes)
                {
                    // A question flagged IncludeInControlAll is copied into the result, and the
                    // break ends the scan of the remaining themes for this pass.
                    if (theme.IncludeInControlAll == true)
                    {
                        // The copies carry the current groupId, so every question drawn in one
                        // call shares a group.
                        randomThemes.Add(new QmQuestion(theme.Name, theme.QuestType, theme.SingularText, theme.DocumentId, theme.DocumentName, theme.BookMark, groupId, theme.Weight, theme.FileData, theme.Extension, theme.IncludeInControlAll, theme.ShowHint, theme.Answers, theme.Id));
                        currCount += (int)theme.Weight;
                        break;
                    }
                    else
                    {
                        foreach (QmQuestion tt in theme.Descendants)
                        {
                            if (currCount < limit)
                            {
                                randomThemes.Add(new QmQuestion(tt.Name, tt.QuestType, tt.SingularText, tt.DocumentId, tt.DocumentName, tt.BookMark, groupId, tt.Weight, tt.FileData, tt.Extension, tt.IncludeInControlAll, tt.ShowHint, tt.Answers, tt.Id));
                                currCount += (int)theme.Weight;
                            }

                        }
                    }
                }
            }
            // groupId advances only when sampling happened, so the next document gets a fresh
            // group.
            groupId++;
            return randomThemes;
        }
    }
    #endregion
}
