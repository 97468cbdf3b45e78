using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Interaction.CorporateReference.Models
{
    /// <summary>
    /// Represent department.
    /// </summary>
    public class Department : IDepartment
    {
        /// <summary>
        /// Department identifier.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Department name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Filial identifier.
        /// </summary>
        public string FilialId { get; set; }

        /// <summary>
        /// Department.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="name">Name.</param>
        /// <param name="filialId">Filial identifier.</param>
        public Department(string id, string name, string filialId)
        {
            // Values are stored exactly as they come from the export, with no trimming or null
            // checks.
            Id = id;
            Name = name;
            // Filled from the division's organization code, linking the department to the filial
            // whose identifier matches it.
            FilialId = filialId;
        }
    }
}
