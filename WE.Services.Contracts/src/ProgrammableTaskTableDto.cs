/*
 * Task row for tables. The task fields go to ProgrammableTaskDto, and read-only module and option
 * counts are kept here, both 0 after the empty constructor. The constructor has no algorithm
 * parameter, so Algorithm stays null unless it is set later.
 */
namespace WE.Services.Contracts
{
    public sealed class ProgrammableTaskTableDto : ProgrammableTaskDto
    {
        public int ModuleCount { get; }

        public int OptionCount { get; }

        public ProgrammableTaskTableDto()
        {
        }

        public ProgrammableTaskTableDto(
            Guid id, 
            int? num, 
            string name, 
            bool @internal,
            Guid? filialId, 
            string filialName,
            string userHasChanged, 
            DateTime dateOfChange,
            int moduleCount, 
            int optionCount) : base(
            id, 
            num, 
            name,
            @internal,
            filialId, 
            filialName,
            userHasChanged,
            dateOfChange)
        {
            ModuleCount = moduleCount;
            OptionCount = optionCount;
        }
    }
}
