/*
 * Variable of a programmable option: a name, value, description and ShowInTable flag, plus the id
 * passed as programmableOptionId, while the id and change stamp go to ChangedDto. It shares its
 * four core fields with ProgrammableInteractiveTableDto, which has no id or change data.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public sealed class ProgrammableVariableDto : ChangedDto
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public Guid ProgrammableOptionId { get; set; }

        public bool ShowInTable { get; set; }

        public ProgrammableVariableDto()
        {
        }

        public ProgrammableVariableDto(
            Guid id, 
            string name, 
            string value,
            string description,
            bool showInTable,
            Guid programmableOptionId,
            string userHasChanged,
            DateTime dateOfChange) : base(
            id, 
            userHasChanged, 
            dateOfChange)
        {
            Name = name;
            Value = value;
            Description = description;
            ShowInTable = showInTable;
            ProgrammableOptionId = programmableOptionId;
        }
    }
}
