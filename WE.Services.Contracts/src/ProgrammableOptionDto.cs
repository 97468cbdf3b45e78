/*
 * Option for a programmable task, carrying a number, an allowable penalty, the task id and name, a
 * file extension and, optionally, file bytes. The shorter constructor leaves FileData null; the
 * longer one calls it and then sets FileData. It derives from ChangedDto, so only the id and
 * change stamp go to the base.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class ProgrammableOptionDto : ChangedDto
    {
        public int? Num { get; set; }

        public double AllowablePenalty { get; set; }

        public Guid ProgrammableTaskId { get; set; }

        /// <summary>
        /// ProgrammableTaskName has no setter and can only come from a constructor, while
        /// ProgrammableTaskId can be reassigned later without it.
        /// </summary>
        public string ProgrammableTaskName { get; }

        public byte[] FileData { get; set; }

        public string Extension { get; set; }

        public ProgrammableOptionDto()
        {
        }

        public ProgrammableOptionDto(
            Guid id, 
            int? num, 
            double allowablePenalty,
            Guid programmableTaskId, 
            string programmableTaskName, 
            string extension, 
            string userHasChanged,
            DateTime dateOfChange) : base(
            id, 
            userHasChanged,
            dateOfChange)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            ProgrammableTaskId = programmableTaskId;
            Extension = extension;
            ProgrammableTaskName = programmableTaskName;
        }

        public ProgrammableOptionDto(
            Guid id,
            int? num,
            double allowablePenalty,
            Guid programmableTaskId,
            string programmableTaskName,
            string extension,
            byte[] fileData,
            string userHasChanged, 
            DateTime dateOfChange) : this(
            id, 
            num,
            allowablePenalty,
            programmableTaskId,
            programmableTaskName,
            extension,
            userHasChanged,
            dateOfChange)
        {
            // fileData is stored exactly as passed, and it is not checked against Extension.
            FileData = fileData;
        }
    }
}
