/*
 * Option row for tables that adds a variable count and a file flag, both read-only.
 */
namespace WE.Services.Contracts
{
    public sealed class ProgrammableOptionTableDto : ProgrammableOptionDto
    {
        public int VariableCount { get; }

        public bool IsHaveFile { get; }

        public ProgrammableOptionTableDto()
        {
        }

        public ProgrammableOptionTableDto(
            Guid id, 
            int? num, 
            double allowablePenalty,
            Guid programmableTaskId, 
            string programmableTaskName, 
            string extension,
            string userHasChanged, 
            DateTime dateOfChange,
            int variableCount) : base(
            id, 
            num,
            allowablePenalty, 
            programmableTaskId,
            programmableTaskName,
            extension,
            userHasChanged,
            dateOfChange)
        {
            // The flag comes from the extension, not from file bytes, which this constructor never
            // receives. For example, the extension "txt" gives true, and a null or empty extension
            // gives false.
            IsHaveFile = !string.IsNullOrEmpty(extension);
            VariableCount = variableCount;
        }
    }
}
