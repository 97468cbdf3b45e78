/*
 * Four sealed types carry testing data for theory, programmable, training and sequence tests. Each
 * one keeps a read-only ThemeCount and a settable ProtocolTheme, both given to its constructor
 * together with the base id. Each also adds fields for its own kind of test, most of them left for
 * callers to fill after construction.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public sealed class ProtocolTheoryTestingDataDto : BaseDto
    {
        public int ThemeCount { get; }

        public ControlType ControlType { get; }

        public ProtocolThemeDto ProtocolTheme { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add ids without creating one; FirstQuestion
        /// stays null until it is assigned.
        /// </summary>
        public IList<Guid> QuestionIds { get; set; } = new List<Guid>();

        public ProtocolQuestionDto FirstQuestion { get; set; }

        /// <summary>
        /// Only this type has an empty constructor; the other three must be built with an id, a
        /// theme count and a theme.
        /// </summary>
        public ProtocolTheoryTestingDataDto()
        {
        }

        public ProtocolTheoryTestingDataDto(
            Guid id,
            ControlType controlType,
            int themeCount,
            ProtocolThemeDto protocolTheme) : base(id)
        {
            ThemeCount = themeCount;
            ControlType = controlType;
            ProtocolTheme = protocolTheme;
        }
    }

    public sealed class ProtocolProgrammableTestingDataDto : BaseDto
    {
        public int ThemeCount { get; }

        /// <summary>
        /// TestTime is text in these testing types, unlike the int TestTime of the protocol rows.
        /// </summary>
        public string TestTime { get; set; }

        public ProtocolThemeDto ProtocolTheme { get; set; }

        public string Algorithm { get; set; }

        /// <summary>
        /// InteractiveTable has no initializer and stays null until it is assigned.
        /// </summary>
        public List<ProgrammableInteractiveTableDto> InteractiveTable { get; set; }

        public string HelpFileName { get; set; }

        public ProtocolProgrammableTestingDataDto(
            Guid id, 
            int themeCount, 
            ProtocolThemeDto protocolTheme) : base(id)
        {
            ThemeCount = themeCount;
            ProtocolTheme = protocolTheme;
        }
    }

    public sealed class ProtocolTrainingTestingDataDto : BaseDto
    {
        public int ThemeCount { get; }

        public Guid TrainingId { get; set; }

        /// <summary>
        /// Fines stays null until it is assigned, while V, E and Elems start as empty lists through
        /// target-typed new.
        /// </summary>
        public double[] Fines { get; set; }

        public string TestTime { get; set; }

        public ProtocolThemeDto ProtocolTheme { get; set; }

        public string HelpFileName { get; set; }

        public List<TrainingVertexDto> V { get; set; } = new ();

        public List<TrainingEdgeDto> E { get; set; } = new ();

        public List<TrainingSchemaElemDto> Elems { get; set; } = new ();

        public ProtocolTrainingTestingDataDto(
            Guid id,
            int themeCount,
            ProtocolThemeDto protocolTheme) : base(id)
        {
            ThemeCount = themeCount;
            ProtocolTheme = protocolTheme;
        }
    }

    public sealed class ProtocolSequenceTestingDataDto : BaseDto
    {
        public int ThemeCount { get; }

        public ProtocolThemeDto ProtocolTheme { get; set; }

        public double AllowablePenalty { get; set; }

        /// <summary>
        /// CurrentTestItem and HelpFileName stay null until they are assigned.
        /// </summary>
        public ProtocolSequenceTestItemDto CurrentTestItem { get; set; }

        public string HelpFileName { get; set; }

        public ProtocolSequenceTestingDataDto(
            Guid id,
            int themeCount,
            ProtocolThemeDto protocolTheme) : base(id)
        {
            ThemeCount = themeCount;
            ProtocolTheme = protocolTheme;
        }
    }
}
