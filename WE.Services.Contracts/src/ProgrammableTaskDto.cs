/*
 * Programmable task transfer object with an Internal flag and an Algorithm text on top of branch
 * reference data. The constructor that takes an algorithm calls the shorter one and sets Algorithm
 * last. The shorter one leaves Algorithm null.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts
{
    public class ProgrammableTaskDto : ReferenceBranchDto
    {
        public bool Internal { get; set; }

        public string Algorithm { get; set; }

        public ProgrammableTaskDto()
        {
        }

        public ProgrammableTaskDto(
            Guid id,
            int? num,
            string name, 
            bool @internal, 
            Guid? filialId,
            string filialName, 
            string userHasChanged, 
            DateTime dateOfChange) : base(
            id,
            num,
            name,
            filialId,
            filialName,
            userHasChanged, 
            dateOfChange)
        {
            // @internal is the keyword escaped as an identifier, so the argument reaches Internal
            // like any other parameter.
            Internal = @internal;
        }

        public ProgrammableTaskDto(
            Guid id,
            int? num,
            string name,
            bool @internal,
            Guid? filialId,
            string filialName,
            string algorithm, 
            string userHasChanged, 
            DateTime dateOfChange) : this(
           id, 
           num,
           name,
           @internal,
           filialId, 
           filialName, 
           userHasChanged,
           dateOfChange)
        {
            Algorithm = algorithm;
        }
    }
}
