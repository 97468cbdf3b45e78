/*
 * Describes one component inside a module, with counts, section data and bookmarks. Six
 * constructors form a chain. The basic one sets the group, the number of items in the test and the
 * total item count. Larger ones add the component id, then the section, trial and study values,
 * then the bookmarks. Two short ones reuse the basic constructor with a null group and a null item
 * count, and put an option count or a question count into TotalItemCount. Most properties have no
 * setter, so they keep whatever the chosen constructor gave them.
 */
using WE.Common.Comparer;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class ModuleComponentDto : UnitDto
    {
        public Guid ComponentId { get; }

        public string Grp { get; set; }

        public int? ItemsInTest { get; set; }

        public int TotalItemCount { get; }

        public int TotalQuestionCount { get; }

        public string SectionName { get; }

        public DateTime? QuestionsOnUpdating { get; }

        public bool AllowTrialQuestion { get; }

        public bool StudyDocParts { get; }

        /// <summary>
        /// Starts as an empty List, so callers can enumerate it without a null check. Only the
        /// bookmark constructor replaces it.
        /// </summary>
        public IEnumerable<string> BookMarks { get; } = new List<string>();

        public FileDto File { get; set; }

        public ModuleComponentDto()
        {
        }

        public ModuleComponentDto(
            Guid id,
            int? num,
            string name,
            bool @internal,
            Guid? filialId,
            string filialName,
            string grp,
            int? itemsInTest,
            int totalItemCount,
            string userHasChanged,
            DateTime dateOfChange) : base(
            id,
            num,
            name,
            @internal,
            filialId,
            filialName,
            userHasChanged,
            dateOfChange)
        {
            Grp = grp;
            // A null itemsInTest becomes 0, so after this constructor ItemsInTest holds a number
            // even though its type allows null.
            ItemsInTest = itemsInTest ?? 0;
            TotalItemCount = totalItemCount;
        }

        public ModuleComponentDto(
            Guid id,
            Guid componentId,
            int? num,
            string name,
            bool @internal,
            Guid? filialId,
            string filialName,
            string grp,
            int? itemsInTest,
            int totalItemCount,
            string userHasChanged,
            DateTime dateOfChange) : this(
            id,
            num,
            name,
            @internal,
            filialId,
            filialName,
            grp,
            itemsInTest,
            totalItemCount,
            userHasChanged,
            dateOfChange)
        {
            // ComponentId is assigned after the basic constructor has run, because that
            // constructor has no component id parameter.
            ComponentId = componentId;
        }

        public ModuleComponentDto(
            Guid id,
            Guid componentId,
            int? num,
            string name,
            bool @internal,
            string sectionName,
            DateTime? questionsOnUpdating,
            Guid? filialId,
            string filialName,
            string grp,
            int? itemsInTest,
            int totalItemCount,
            bool allowTrialQuestion,
            bool studyDocParts,
            int totalQuestionCount,
            string userHasChanged,
            DateTime dateOfChange) : this(
            id,
            componentId,
            num,
            name,
            @internal,
            filialId,
            filialName,
            grp,
            itemsInTest,
            totalItemCount,
            userHasChanged,
            dateOfChange)
        {
            // The section name and update time are not passed down the chain, so they are set here
            // together with the trial, study and question count values.
            SectionName = sectionName;
            StudyDocParts = studyDocParts;
            TotalQuestionCount = totalQuestionCount;
            AllowTrialQuestion = allowTrialQuestion;
            QuestionsOnUpdating = questionsOnUpdating;
        }

        public ModuleComponentDto(
            Guid id,
            Guid componentId,
            int? num,
            string name,
            bool @internal,
            string sectionName,
            DateTime? questionsOnUpdating,
            Guid? filialId,
            string filialName,
            string grp,
            int? itemsInTest,
            int totalItemCount,
            bool allowTrialQuestion,
            bool studyDocParts,
            IEnumerable<string> bookMarks,
            int totalQuestionCount,
            string userHasChanged,
            DateTime dateOfChange) : this(
            id,
            componentId,
            num,
            name,
            @internal,
            sectionName,
            questionsOnUpdating,
            filialId,
            filialName,
            grp,
            itemsInTest,
            totalItemCount,
            allowTrialQuestion,
            studyDocParts,
            totalQuestionCount,
            userHasChanged,
            dateOfChange)
        {
            // Null and empty entries are dropped, and duplicates are removed with ordinal string
            // equality before sorting. For example, null, "b", "", "b", "a" becomes "b" and "a"
            // before the sort. A null bookMarks sequence makes Where throw ArgumentNullException.
            BookMarks = bookMarks
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .ToList();
            // NaturalComparer is disposable and is disposed when the constructor ends. The cast to
            // List is valid because ToList has just produced a List.
            using var comparer = new NaturalComparer();
            ((List<string>)BookMarks).Sort(comparer);
        }

        /// <summary>
        /// optionCount goes into the totalItemCount position, so TotalItemCount holds the option
        /// count. Grp stays null and ItemsInTest becomes 0.
        /// </summary>
        public ModuleComponentDto(
            Guid id,
            int? num,
            string name,
            bool @internal,
            Guid? filialId,
            string filialName,
            int optionCount,
            string userHasChanged,
            DateTime dateOfChange) : this(
            id,
            num,
            name,
            @internal,
            filialId,
            filialName,
            null,
            null,
            optionCount,
            userHasChanged,
            dateOfChange)
        {
        }

        /// <summary>
        /// questCount also goes into TotalItemCount rather than TotalQuestionCount, which stays 0
        /// here. ComponentId stays the empty Guid.
        /// </summary>
        public ModuleComponentDto(
            Guid id,
            int? num,
            string name,
            bool @internal,
            string sectionName,
            DateTime? questionsOnUpdating,
            Guid? filialId,
            string filialName,
            int questCount,
            string userHasChanged,
            DateTime dateOfChange) : this(
            id,
            num,
            name,
            @internal,
            filialId,
            filialName,
            null,
            null,
            questCount,
            userHasChanged,
            dateOfChange)
        {
            // The section fields are set after the chain because the basic constructor takes no
            // section parameters.
            SectionName = sectionName;
            QuestionsOnUpdating = questionsOnUpdating;
        }
    }
}
