/*
 * Plain record of a name, value and description plus a ShowInTable flag. Every property is
 * settable, and the constructor only copies its four arguments.
 */
namespace WE.Services.Contracts
{
    public sealed class ProgrammableInteractiveTableDto
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public bool ShowInTable { get; set; }

        public ProgrammableInteractiveTableDto()
        {
        }

        public ProgrammableInteractiveTableDto(string name, string value, string description, bool showInTable)
        {
            Name = name;
            Value = value;
            Description = description;
            ShowInTable = showInTable;
        }
    }
}
